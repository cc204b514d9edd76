/*
 * Moves a guest around a closed loop of points at constant speed from a clock. In a room that
 * clock is Photon's shared network time, so clients place the guest from the same time value
 * instead of each running its own walk. Setup precomputes the cumulative distances along the loop.
 * Update turns the clock, a per-guest phase and any paused time into a distance, finds the segment
 * it falls on and interpolates the position and heading. Pause holds him still and adds the held
 * time to an offset that is subtracted from the clock.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// A guest walking a loop of points. The position on the loop follows a shared clock, so every client sees the guest at the same spot.
    /// </summary>
    public sealed class NpcWanderer : MonoBehaviour
    {
        private const float Speed = 1.0f;

        private readonly List<Vector3> _points = new List<Vector3>();
        /// <summary>
        /// Holds one more entry than the number of points, because the last segment closes the loop
        /// back to the first point.
        /// </summary>
        private readonly List<float> _cumulative = new List<float>();
        private float _length;
        /// <summary>
        /// A fraction of the loop length that shifts where this guest is at a given time, so guests
        /// on the same path spread out.
        /// </summary>
        private float _phase;
        private NpcBody _body;
        private float _pausedUntil;
        private double _pauseOffset;

        public void Setup(List<Vector3> points, float phase)
        {
            _body = GetComponent<NpcBody>();
            _points.AddRange(points);
            _cumulative.Add(0f);
            for (int i = 0; i < _points.Count; i++)
            {
                // The modulo wraps the last point back to the first, so the closed loop is
                // included in the total length.
                _length += Vector3.Distance(_points[i], _points[(i + 1) % _points.Count]);
                _cumulative.Add(_length);
            }
            _phase = phase;
        }

        public void Pause(float seconds) { _pausedUntil = Time.time + seconds; }
        /// <summary>
        /// Outside a room, or if the network time cannot be read, local game time is used instead.
        /// </summary>
        private static double Now
        {
            get
            {
                try { return PhotonNetwork.InRoom ? PhotonNetwork.Time : Time.timeAsDouble; }
                catch { return Time.timeAsDouble; }
            }
        }

        private void Update()
        {
            // A loop of a single point, or of identical points, has zero length and the guest
            // stays where he is.
            if (_body == null || _length <= 0f) return;
            if (Time.time < _pausedUntil)
            {
                // While paused the clock offset grows, so he resumes where he stopped.
                _pauseOffset += Time.deltaTime;
                _body.SetWalking(false);
                return;
            }
            // Shared clock (host timeline) drives everyone to the same spot.
            float dist = (float)((((Now - _pauseOffset) * Speed) + _phase * _length) % _length);
            // The C# remainder keeps the sign of the dividend, so a pause offset larger than the
            // clock gives a negative remainder; adding the length brings it back into range.
            if (dist < 0f) dist += _length;
            int seg = 0;
            while (seg < _points.Count - 1 && _cumulative[seg + 1] < dist) seg++;
            var a = _points[seg];
            var b = _points[(seg + 1) % _points.Count];
            float segLen = _cumulative[seg + 1] - _cumulative[seg];
            // A segment of almost zero length places him at its start instead of dividing by a
            // tiny value.
            float t = segLen > 0.001f ? (dist - _cumulative[seg]) / segLen : 0f;
            Vector3 pos = Vector3.Lerp(a, b, t);
            Vector3 dir = b - a;
            dir.y = 0f;
            // With no horizontal direction he keeps his current yaw.
            float yaw = dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir.normalized).eulerAngles.y : transform.eulerAngles.y;
            // The heading turns toward the segment direction gradually each frame rather than
            // snapping at the corners.
            _body.Place(pos, Mathf.LerpAngle(transform.eulerAngles.y, yaw, 8f * Time.deltaTime));
            _body.SetWalking(true);
        }
    }
}
