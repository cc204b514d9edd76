/*
 * Keeps a cached list of the root's AudioSources, refreshed every 5 s, and a single muted flag
 * that a 0.25 s camera check flips. Apply pushes that flag onto each cached source whenever either
 * one changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Layout;

/// <summary>
/// Schaltet die Audioquellen des Casinos stumm, solange die Kamera außerhalb der Zone ist,
/// und drinnen wieder laut. Sucht alle 5 s nach neuen Quellen.
/// </summary>
public sealed class CasinoAudioGate : MonoBehaviour
{
    /// <summary>
    /// With no zone or no camera, the gate counts as inside and the sources stay audible.
    /// </summary>
    public Bounds? Zone;

    private readonly List<AudioSource> _sources = new();
    private float _nextScan;
    private float _nextCheck;
    private bool _muted;

    private void Update()
    {
        if (Time.time >= _nextScan)
        {
            _nextScan = Time.time + 5f;
            _sources.Clear();
            GetComponentsInChildren(true, _sources);
            // Reapplying after each rescan gives sources added since the last scan the current
            // mute state.
            Apply();
        }
        if (Time.time < _nextCheck)
        {
            return;
        }
        _nextCheck = Time.time + 0.25f;
        Transform? cam = MainCamera.instance != null ? MainCamera.instance.transform
            : Camera.main != null ? Camera.main.transform : null;
        bool outside = cam != null && Zone.HasValue && !Zone.Value.Contains(cam.position);
        if (outside == _muted)
        {
            return;
        }
        _muted = outside;
        Apply();
    }

    private void Apply()
    {
        foreach (AudioSource s in _sources)
        {
            if (s != null)
            {
                s.mute = _muted;
            }
        }
    }
}
