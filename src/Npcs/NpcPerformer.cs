/*
 * Drives a staff NPC beside a stage from its Update loop. Every half second it checks whether a
 * living character stands in a box above the stage deck. If so, he walks to a point at the stage's
 * front corner; he walks back to his home spot after the stage has been empty for ReturnAfter
 * seconds. While he stands at home and is not moving, he cheers at random intervals and sometimes
 * says one of four lines in turn.
 */
using PeakCasino.Localization;
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// A staff performer: on his spot beside the stage he plays to the crowd. When someone steps onto the stage he walks up to it, and he returns to his spot once the stage has been free for a while.
    /// </summary>
    public sealed class NpcPerformer : MonoBehaviour
    {
        /// <summary>
        /// Seconds the stage must stay empty, counted from the last check that saw someone on it,
        /// before he walks home.
        /// </summary>
        private const float ReturnAfter = 10f;

        private NpcBody _body;
        private Transform _stage;
        private Vector3 _home;
        private float _homeYaw;
        private float _freeSince;
        private float _next;
        private float _nextCheck;
        private bool _onSpot = true;
        private int _line;

        /// <summary>
        /// Copies the spot's pose once, so moving the spot transform later does not move his home.
        /// </summary>
        public void Setup(Transform stage, Transform spot)
        {
            _stage = stage;
            _home = spot.position;
            _homeYaw = spot.rotation.eulerAngles.y;
        }

        private void Start()
        {
            _body = GetComponent<NpcBody>();
            // The first cheer comes 2 to 6 seconds after start, so several performers do not cheer
            // at the same time.
            _next = Time.time + UnityEngine.Random.Range(2f, 6f);
        }
        private bool PlayerOnStage()
        {
            if (_stage == null) return false;
            foreach (var ch in Character.AllCharacters)
            {
                if (ch == null || ch.data == null || ch.data.dead) continue;
                // Inside the stage box in its own orientation, with height above the deck.
                var local = _stage.InverseTransformPoint(ch.Center);
                // The bounds are in stage-local units and are not centred on z: for example, a
                // character at local (2, 1, 2.3) is on the stage, while one at (2, 1, -2.5) is
                // not.
                if (Mathf.Abs(local.x) < 4.1f && local.z > -2.1f && local.z < 2.4f && local.y > 0.3f && local.y < 3f) return true;
            }
            return false;
        }
        private void Update()
        {
            if (_body == null) return;
            if (Time.time >= _nextCheck)
            {
                _nextCheck = Time.time + 0.5f;
                if (PlayerOnStage())
                {
                    // Refreshed on each check that sees someone, so the return timer counts from
                    // the last check that found a character.
                    _freeSince = Time.time;
                    // A walk already in progress is not interrupted, and the walk up starts only
                    // from the home spot.
                    if (_onSpot && !_body.Moving)
                    {   // walk up to the stage's front corner
                        _onSpot = false;
                        var dance = _stage.TransformPoint(new Vector3(3.4f, 0.6f, -1.1f));
                        // He faces 60 degrees to the left of the stage's own yaw.
                        _body.WalkTo(dance, _stage.eulerAngles.y - 60f, null);
                    }
                }
                else if (!_onSpot && !_body.Moving && Time.time - _freeSince > ReturnAfter)
                {
                    _onSpot = true;
                    _body.WalkTo(_home, _homeYaw, null);
                }
            }
            // Cheering pauses while he is away from home or walking.
            if (!_onSpot || _body.Moving || Time.time < _next) return;
            _next = Time.time + UnityEngine.Random.Range(6f, 11f);
            _body.Gesture("Victory");
            // The counter advances only when a line is spoken and cycles through keys
            // npc.performer.0 to 3; about 60% of cheers come with a line.
            if (UnityEngine.Random.value < 0.6f) _body.Say(Loc.T($"npc.performer.{_line++ % 4}"), 3.5f);
        }
    }
}
