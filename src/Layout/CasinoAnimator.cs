/*
 * Animates the built casino from its root. Start walks each direct child of the root once,
 * collecting renderers named Lamp_<number> and transforms named Spinner, and Update then turns the
 * spinners every frame and steps a three-phase chase light every 0.14 s. Objects added under the
 * root after Start are not picked up.
 */
using System.Collections.Generic;
using PeakCasino.Games.Wheel;
using UnityEngine;

namespace PeakCasino.Layout;

/// <summary>
/// Belebt den Saal: Lampen laufen im Lauflicht, Spinner drehen sich. Liegt als
/// MonoBehaviour auf dem Root-GameObject des Casinos.
/// </summary>
public sealed class CasinoAnimator : MonoBehaviour
{
    /// <summary>
    /// Both lamp states share one warm hue, and only the intensity differs: 2.2 times when on, 0.25
    /// times when off.
    /// </summary>
    private static readonly Color LampOn = new Color(1f, 0.75f, 0.30f) * 2.2f;
    private static readonly Color LampOff = new Color(1f, 0.75f, 0.30f) * 0.25f;
    private const float StepSeconds = 0.14f;

    private readonly List<(Renderer rend, int index)> _lamps = new();
    private readonly List<(Transform t, Vector3 axis, float speed)> _spinners = new();
    /// <summary>
    /// Swapped onto each lamp renderer to set _EmissionColor per renderer without changing the
    /// shared material.
    /// </summary>
    private MaterialPropertyBlock _on;
    private MaterialPropertyBlock _off;
    private float _next;
    private int _step;

    private void Start()
    {
        _on = new MaterialPropertyBlock();
        _on.SetColor("_EmissionColor", LampOn);
        _off = new MaterialPropertyBlock();
        _off.SetColor("_EmissionColor", LampOff);

        foreach (Transform part in transform)
        {
            bool wheel = part.GetComponent<FortuneWheel>() != null;
            foreach (Renderer r in part.GetComponentsInChildren<Renderer>(true))
            {
                // Substring(5) drops the "Lamp_" prefix, so "Lamp_7" registers with index 7; a
                // name that does not parse as a number is ignored.
                if (r.name.StartsWith("Lamp_") && int.TryParse(r.name.Substring(5), out int i))
                {
                    _lamps.Add((r, i));
                }
            }
            foreach (Transform t in part.GetComponentsInChildren<Transform>(true))
            {
                // Parts that carry a FortuneWheel are skipped, so no spinner beneath them turns
                // here.
                if (t.name != "Spinner" || wheel)
                {
                    continue;
                }
                if (part.name == "WheelOfFortune")
                {
                    _spinners.Add((t, Vector3.forward, 40f));
                }
                else if (part.name == "CoinPickup" || t.GetComponentInParent<PeakCasino.Economy.CoinField>() != null)
                {
                    // Spinners under a part named CoinPickup or beneath a CoinField turn at 120
                    // degrees per second about their local up axis.
                    _spinners.Add((t, Vector3.up, 120f));
                }
                else
                {
                    _spinners.Add((t, Vector3.up, 30f));
                }
            }
        }
        CasinoLog.Debug($"[Animator] {_lamps.Count} Lampen, {_spinners.Count} Spinner.");
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        // Speeds are in degrees per second, scaled by frame time: at 60 fps a 120-degree spinner
        // turns 2 degrees per frame.
        foreach (var (t, axis, speed) in _spinners)
        {
            if (t != null && t.gameObject.activeInHierarchy)
            {
                t.Rotate(axis, speed * dt, Space.Self);   // Space.Self: Neigung aus der Ruhelage bleibt
            }
        }
        if (Time.time < _next)
        {
            return;
        }
        _next = Time.time + StepSeconds;
        _step++;
        foreach (var (rend, index) in _lamps)
        {
            if (rend != null)
            {
                // Every third lamp is lit, and the pattern shifts by one lamp per step. At step 1,
                // indices 2, 5 and 8 glow; at step 2, indices 1, 4 and 7. A full cycle takes three
                // steps, or 0.42 s.
                rend.SetPropertyBlock((index + _step) % 3 == 0 ? _on : _off);
            }
        }
    }
}
