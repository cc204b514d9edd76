/*
 * Seats an NPC on the stool of one slot machine and has him spin it now and then. Setup seats him
 * at once and computes a watch spot beside the stool. Every 0.4 seconds CheckPlace stands him up
 * when a living character comes near the stool, and seats him again after the stool has been free
 * for ReturnAfter seconds. Each frame he looks up the machine by ID, announces his own payout when
 * a spin ends, and, only on the authority, starts a new spin at random intervals while seated and
 * the machine is idle.
 */
using PeakCasino.Games.Slots;
using PeakCasino.Net;
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// A visitor at one slot machine: sits on its stool and spins it now and then, stands aside when a player comes close, and sits down again once the spot has been free for a while.
    /// </summary>
    public sealed class SlotPatron : MonoBehaviour
    {
        private const float SeatHeight = 0.62f;
        private const float YieldRadius = 1.2f;
        private const float ReturnAfter = 10f;

        private NpcBody _body;
        private int _machineId;
        private Transform _machine;
        private Vector3 _stool;
        private float _yaw;
        private Vector3 _watchPos;
        private bool _seated;
        private float _freeSince;
        private float _nextSpin;
        private float _nextCheck;
        private bool _wasSpinning;

        /// <summary>machine is the slots' own root (identity only); stool is world space.</summary>
        public void Setup(int machineId, Transform machine, Vector3 stool)
        {
            _body = GetComponent<NpcBody>();
            _machineId = machineId;
            _machine = machine;
            _stool = stool;
            // He faces opposite to the machine's own yaw.
            _yaw = machine.rotation.eulerAngles.y + 180f;
            var f = machine.forward;
            f.y = 0f;
            // The watch spot lies 0.9 units along the machine's flattened forward axis and 0.6
            // units along its right axis from the stool.
            _watchPos = stool + f.normalized * 0.9f + machine.right * 0.6f;
            _body.SitAt(stool, _yaw, SeatHeight);
            _seated = true;
            _nextSpin = Time.time + UnityEngine.Random.Range(3f, 12f);
        }

        /// <summary>
        /// The machine is looked up by ID every frame, so he idles harmlessly while the machine is
        /// not registered.
        /// </summary>
        private SlotMachine Machine => SlotMachine.Registry.TryGetValue(_machineId, out var m) ? m : null;
        private void Update()
        {
            if (_body == null) return;
            if (Time.time >= _nextCheck)
            {
                _nextCheck = Time.time + 0.4f;
                CheckPlace();
            }
            var sm = Machine;
            if (sm == null) return;
            // His own win gets a line.
            bool spinning = sm.State == SlotMachine.MachineState.Spinning;
            // Reacts once, on the frame the machine leaves the Spinning state, and only when the
            // last spin was made under his name and paid out.
            if (_wasSpinning && !spinning && sm.LastSpinner == _body.DisplayName && sm.LastPayout > 0)
                _body.Say(sm.LastPayout >= sm.LastPrice * 10 ? "JACKPOT!" : "+" + sm.LastPayout, 2.5f);
            _wasSpinning = spinning;
            // Only the authority starts spins, so a room does not get a spin from every client for
            // the same NPC.
            if (!_seated || !CasinoNet.IsAuthority || Time.time < _nextSpin) return;
            // The next spin time advances even when the machine is busy, so a missed chance waits
            // a full new interval.
            _nextSpin = Time.time + UnityEngine.Random.Range(7f, 18f);
            if (sm.State == SlotMachine.MachineState.Idle)
                sm.TryNpcSpin(_body.DisplayName);
        }
        private void CheckPlace()
        {
            bool yieldSeat = false;
            foreach (var ch in Character.AllCharacters)
            {
                if (ch == null || ch.data == null || ch.data.dead) continue;
                var d = ch.Center - _stool;
                d.y = 0f;
                // The radius is measured horizontally; one nearby living character is enough to
                // give up the stool.
                if (d.sqrMagnitude < YieldRadius * YieldRadius) { yieldSeat = true; break; }
            }
            if (yieldSeat)
            {
                _freeSince = Time.time;
                if (_seated && !_body.Moving)
                {
                    _seated = false;
                    _body.WalkTo(_watchPos, _yaw, null);
                }
            }
            else if (!_seated && !_body.Moving && Time.time - _freeSince > ReturnAfter)
            {
                // He counts as seated only when the walk finishes and sits him down, so no spins
                // start while he is still walking back.
                _body.WalkTo(_stool, _yaw, () => { _body.SitAt(_stool, _yaw, SeatHeight); _seated = true; });
            }
        }
    }
}
