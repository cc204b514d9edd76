using System.Collections;
using TMPro;
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// A figure on the casino floor, driven by a legacy Animation component: Idle and Walk loop, every
    /// other clip clamps on its last frame. Sitting lifts the body to the seat and bends the legs by hand.
    /// </summary>
    public sealed class NpcBody : MonoBehaviour
    {
        /// <summary>
        /// Hip height of the sitting pose above the floor. The body is lifted by seatHeight minus
        /// this: a 0.51 seat lifts it 0.07, a 0.78 stool 0.34, and any seat at or below 0.44 leaves
        /// it on the floor.
        /// </summary>
        private const float SitPoseHeight = 0.44f;
        private const float ShinLength = 0.285f;
        private const float WalkSpeed = 1.15f;
        private const float TurnSpeed = 240f;

        public string DisplayName { get; private set; }
        public bool Sitting { get; private set; }
        public bool Moving => _move != null;

        private Animation _anim;
        private Coroutine _move;
        private Coroutine _gesture;
        private TextMeshPro _bubble;
        private float _bubbleUntil;
        private Transform _lookTarget;
        private float _lookUntil;
        private float _baseYaw;
        private float _seatFloorY; // floor height the sit was started from, so leaving lands on it
        private Transform _upperL, _upperR, _lowerL, _lowerR, _footL, _footR;

        /// <summary>
        /// Instantiates the bundled figure and dresses it via <see cref="NpcLook"/>.
        /// </summary>
        public static NpcBody Spawn(string figure, string displayName, int seed, bool tintClothes, Vector3 pos, float yaw, Transform parent)
        {
            var prefab = CasinoBundle.Get("Npc_" + figure);
            if (prefab == null) { CasinoLog.Warning($"[Npc] Figur '{figure}' fehlt im Bundle."); return null; }

            // Awake runs inside AddComponent, before DisplayName and _baseYaw are set, so it must
            // not read them.
            var go = Object.Instantiate(prefab, pos, Quaternion.Euler(0f, yaw, 0f), parent);
            go.name = $"Npc_{displayName}";
            NpcLook.Apply(go, seed, tintClothes);

            var npc = go.AddComponent<NpcBody>();
            npc.DisplayName = displayName;
            npc._baseYaw = yaw;

            // The capsule runs from the figure's origin up to 3.2 local units: centre 1.6 plus or
            // minus half the height.
            var col = go.AddComponent<CapsuleCollider>();
            col.center = new Vector3(0f, 1.6f, 0f);
            col.height = 3.2f;
            col.radius = 0.4f;
            return npc;
        }

        private void Awake()
        {
            _anim = GetComponent<Animation>();
            if (_anim != null)
            {
                foreach (AnimationState state in _anim)
                    state.wrapMode = state.name is "Idle" or "Walk" ? WrapMode.Loop : WrapMode.ClampForever;
                if (_anim["Idle"] != null)
                    _anim["Idle"].normalizedTime = Random.value;
                _anim.Play("Idle");
            }
            // Bones are found by name. A figure missing a thigh or shin keeps that leg unbent, and
            // one missing a foot keeps the foot where the animation put it.
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
                switch (child.name)
                {
                    case "UpperLeg.L": _upperL = child; break;
                    case "UpperLeg.R": _upperR = child; break;
                    case "LowerLeg.L": _lowerL = child; break;
                    case "LowerLeg.R": _lowerR = child; break;
                    case "Foot.L": _footL = child; break;
                    case "Foot.R": _footR = child; break;
                }
        }

        /// <summary>
        /// Put the legs where the bench is: thigh forward, shin down, applied on top of the animated pose.
        /// </summary>
        private void BendLegs()
        {
            Bend(_upperL, _lowerL, _footL);
            Bend(_upperR, _lowerR, _footR);
        }

        private static void Bend(Transform upper, Transform lower, Transform foot)
        {
            if (upper == null || lower == null) return;
            // The rotations are multiplied onto the current pose, so this must follow the
            // animation's write each frame, as it does from LateUpdate.
            upper.localRotation *= Quaternion.AngleAxis(-70f, Vector3.right);
            lower.localRotation *= Quaternion.AngleAxis(75f, Vector3.right);
            if (foot != null)
                foot.position = lower.position + lower.up * ShinLength * lower.lossyScale.y / 0.54f;
        }

        /// <summary>
        /// Rewinds the state before cross-fading to it, since most clips here are ClampForever.
        /// </summary>
        private void Fade(string state, float time = 0.25f)
        {
            if (_anim == null || _anim[state] == null) return;
            _anim[state].time = 0f;
            _anim.CrossFade(state, time);
        }

        /// <summary>Plays a one-shot body animation over the idle, if this NPC has it.</summary>
        public void Gesture(string state)
        {
            // Gestures are ignored while walking, and while sitting only PickUp gets through.
            if (_anim == null || _anim[state] == null || Moving) return;
            if (Sitting && state != "PickUp") return;
            // A new gesture cancels the running one, so its return to Idle cannot cut the new clip
            // short.
            if (_gesture != null) StopCoroutine(_gesture);
            _gesture = StartCoroutine(GestureRoutine(state));
        }

        private IEnumerator GestureRoutine(string state)
        {
            if (Sitting && state != "PickUp")
            {
                // Seated figures skip every gesture but PickUp.
                yield return new WaitForSeconds(0.1f);
                _gesture = null;
                yield break;
            }
            Fade(state, 0.2f);
            yield return new WaitForSeconds(_anim[state].length);
            // Returns to Idle, which a seated figure also holds, unless a walk started meanwhile
            // and keeps its own animation.
            if (!Moving) Fade("Idle", 0.3f);
            _gesture = null;
        }

        public void WalkTo(Vector3 target, float yaw, System.Action arrived = null)
        {
            // Stopping the old walk also drops its arrived callback, which then never runs.
            if (_move != null) StopCoroutine(_move);
            _move = StartCoroutine(WalkRoutine(target, yaw, arrived));
        }

        private IEnumerator WalkRoutine(Vector3 target, float yaw, System.Action arrived)
        {
            // Standing up finishes first, so the drop to the floor is not mixed with the
            // horizontal walk.
            if (Sitting) yield return StandUpRoutine();

            var to = target - transform.position;
            to.y = 0f;
            // Targets within 0.1 horizontally skip the walk and the position is left unchanged;
            // only the final turn happens.
            if (to.sqrMagnitude > 0.01f)
            {
                Fade("Walk", 0.25f);
                while (true)
                {
                    var remaining = target - transform.position;
                    remaining.y = 0f;
                    if (remaining.magnitude < 0.05f) break;

                    transform.rotation = Quaternion.RotateTowards(transform.rotation,
                        Quaternion.LookRotation(remaining.normalized, Vector3.up),
                        TurnSpeed * Time.deltaTime);
                    var step = Mathf.Min(remaining.magnitude, WalkSpeed * Time.deltaTime);
                    var pos = transform.position + remaining.normalized * step;
                    // Height changes by no more than the horizontal step, so slopes are climbed
                    // along the way rather than at once.
                    pos.y = Mathf.MoveTowards(transform.position.y, target.y, step);
                    transform.position = pos;
                    yield return null;
                }
                transform.position = target;
            }

            _baseYaw = yaw;
            var end = Quaternion.Euler(0f, yaw, 0f);
            while (Quaternion.Angle(transform.rotation, end) > 1f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, end, TurnSpeed * Time.deltaTime);
                yield return null;
            }
            Fade("Idle", 0.25f);

            // Cleared before the callback, so Moving is false inside it and a WalkTo from the
            // callback does not stop this routine.
            _move = null;
            arrived?.Invoke();
        }

        public void Place(Vector3 pos, float yaw)
        {
            transform.position = pos;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            _baseYaw = yaw;
        }

        /// <summary>
        /// Switches between the Walk and Idle loops without moving the body; the caller moves it.
        /// </summary>
        public void SetWalking(bool walking)
        {
            if (_anim == null) return;
            var state = walking ? "Walk" : "Idle";
            if (!_anim.IsPlaying(state)) Fade(state, 0.25f);
        }

        /// <summary>Lifts the body so its hips reach <paramref name="seatHeight"/> above the given floor point
        /// and keeps the legs bent until it stands up again.</summary>
        public void SitAt(Vector3 seatFloor, float yaw, float seatHeight)
        {
            // Sitting cancels a walk without its callback. Clearing _move lets LateUpdate turn the
            // body to the seat yaw.
            if (_move != null) StopCoroutine(_move);
            _move = null;
            Sitting = true;
            _seatFloorY = seatFloor.y;
            // Place also sets _baseYaw, so the idle turn in LateUpdate holds the seat facing.
            Place(seatFloor + Vector3.up * Mathf.Max(0f, seatHeight - SitPoseHeight), yaw);
            Fade("Idle", 0.2f);
        }

        /// <summary>Drops back to the floor the sit started from, then calls <paramref name="done"/>.</summary>
        public void StandUp(System.Action done = null)
        {
            if (!Sitting) { done?.Invoke(); return; }
            StartCoroutine(StandUpThen(done));
        }

        private IEnumerator StandUpThen(System.Action done)
        {
            yield return StandUpRoutine();
            done?.Invoke();
        }

        private IEnumerator StandUpRoutine()
        {
            // Cleared at the start, so LateUpdate stops bending the legs and may turn the body
            // during the 0.35 s descent.
            Sitting = false;
            float from = transform.position.y;
            float to = _seatFloorY;
            for (float t = 0f; t < 0.35f;)
            {
                t += Time.deltaTime;
                var p = transform.position;
                p.y = Mathf.Lerp(from, to, Mathf.Clamp01(t / 0.35f));
                transform.position = p;
                yield return null;
            }
            Fade("Idle", 0.25f);
        }

        /// <summary>Turn toward a transform for a short while.</summary>
        public void LookAt(Transform target, float seconds = 4f)
        {
            _lookTarget = target;
            // The turn holds until Time.time passes this. LookAt(null, 0) ends it at once.
            _lookUntil = Time.time + seconds;
        }

        public void Say(string text, float seconds = 4f)
        {
            // The bubble is made once and reused. Each later Say replaces the text and restarts
            // the timer.
            if (_bubble == null)
            {
                var go = new GameObject("Bubble");
                go.transform.SetParent(transform, false);
                // Dividing by the body's scale keeps the bubble 2.55 world units up: with scale 2
                // the local offset is 1.275. The 0.01 floor avoids dividing by zero.
                go.transform.localPosition = new Vector3(0f, 2.55f / Mathf.Max(0.01f, transform.localScale.y), 0f); // above any head
                go.transform.localScale = Vector3.one / Mathf.Max(0.01f, transform.localScale.x);                    // undo the body's scale
                _bubble = Fonts.CreateText(go.transform, 200f, 90f, Color.white, 60f, 110f);
                if (_bubble != null)
                {
                    _bubble.outlineWidth = 0f;
                    _bubble.textWrappingMode = TextWrappingModes.Normal;  // wrap at the 200-unit width, not the text's natural width
                    _bubble.alignment = TextAlignmentOptions.Bottom;      // grow upward
                    var material = _bubble.fontMaterial;
                    material.SetFloat("unity_GUIZTestMode", 8f); // always in front of the NPC it is attached to
                    material.renderQueue = 4000;
                }
            }
            if (_bubble == null) return;
            _bubble.text = $"<mark=#000000B8 padding=\"16,16,8,8\">{text}</mark>";
            _bubble.gameObject.SetActive(true);
            _bubbleUntil = Time.time + seconds;
        }

        private void LateUpdate()
        {
            // Runs every frame while seated, after the animation has posed the bones.
            if (Sitting) BendLegs();

            if (_bubble != null && _bubble.gameObject.activeSelf)
            {
                if (Time.time > _bubbleUntil)
                    _bubble.gameObject.SetActive(false);
                else
                {
                    var cam = MainCamera.instance != null ? MainCamera.instance.transform
                            : Camera.main != null ? Camera.main.transform : null;
                    if (cam != null)
                        _bubble.transform.rotation = Quaternion.LookRotation(_bubble.transform.position - cam.position, Vector3.up);
                }
            }

            // The walk routine owns rotation while moving.
            if (Moving) return;

            Quaternion target;
            if (_lookTarget != null && Time.time < _lookUntil && !Sitting)
            {
                var to = _lookTarget.position - transform.position;
                to.y = 0f;
                // A target almost on top of the body gives no usable direction, so the current
                // rotation is kept.
                if (to.sqrMagnitude < 0.01f) return;
                target = Quaternion.LookRotation(to.normalized, Vector3.up);
            }
            else
            {
                // Once the look has expired, or while seated, the figure turns back to its resting
                // yaw at 180° per second.
                target = Quaternion.Euler(0f, _baseYaw, 0f);
            }
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target, 180f * Time.deltaTime);
        }
    }
}
