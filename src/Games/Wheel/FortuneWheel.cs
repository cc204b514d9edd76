/*
 * A fortune wheel that players pay to spin and whose result every player in the room sees.
 * Interact_CastFinished charges chips, rolls a weighted segment, sends it through WheelNet and
 * starts Spin; other devices find the same wheel in the static Registry by a position-derived Id
 * and replay the spin without payout. _spinning blocks interaction, idle turning and replays until
 * a spin ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PeakCasino.Economy;
using PeakCasino.Localization;
using UnityEngine;

namespace PeakCasino.Games.Wheel;

/// <summary>
/// Das Gluecksrad: 24 Felder, die Werte stehen auch mehrfach auf dem Rad und
/// werden gewichtet gezogen. Auszahlung: Feldwert x 5 Chips, X zahlt nichts.
/// Ein Spin kostet 20 Chips, Mitspieler sehen den Lauf.
/// </summary>
public sealed class FortuneWheel : MonoBehaviour, IInteractibleConstant, IInteractible
{
    public const int ChipsPerPoint = 5;
    /// <summary>
    /// The index is the segment number and maps to an angle in Spin, so order matters; the 24
    /// entries hold '1' seven times, '2' six, '5' four, '10' three, '20' twice, '50' and 'X' once.
    /// </summary>
    public static readonly string[] Labels =
    {
        "1", "2", "5", "10", "20", "1", "2", "5", "1", "50", "2", "1", "5", "10", "1",
        "2", "20", "1", "5", "2", "1", "10", "2", "X"
    };

    /// <summary>Anteil je Label. Gleiche Werte teilen sich ihren Anteil
    /// gleichmaessig auf.</summary>
    private static readonly Dictionary<string, float> LabelWeight = new Dictionary<string, float>
    {
        ["1"] = 0.35f, ["2"] = 0.30f, ["5"] = 0.18f, ["10"] = 0.08f,
        ["20"] = 0.03f, ["50"] = 0.008f, ["X"] = 0.052f
    };
    private const float SegmentDeg = 360f / 24f;      // = 15 Grad je Feld
    private const float SpinSeconds = 6.5f;
    private const float IdleSpeed = 6f;               // Grad/Sekunde, wenn frei

    public int Id { get; private set; }
    public bool holdOnFinish => false;

    /// <summary>
    /// Shared by all wheels and keyed by Id; a wheel whose Id equals an existing one replaces that
    /// entry.
    /// </summary>
    private static readonly Dictionary<int, FortuneWheel> Registry = new Dictionary<int, FortuneWheel>();
    private Transform _spinner;
    private AudioSource _audio;
    private bool _spinning;

    private void Awake()
    {
        // Depth-first search for the first child named Spinner; without one the wheel neither
        // idles nor animates.
        _spinner = FindDeep(transform, "Spinner");
        _audio = CasinoAudio.Source(gameObject, 14f);
        WheelNet.Register();
    }

    /// <summary>Die Id entsteht aus der Position, damit alle Geraete dasselbe
    /// Rad gleich benennen.</summary>
    private void Start()
    {
        Vector3 p = transform.position;
        // Positions are rounded to tenths, multiplied by two constants and XORed, since * binds
        // before ^; for example x = 1.23 and z = -4.56 give 12 * 73856093 ^ -46 * 19349663.
        Id = Mathf.RoundToInt(p.x * 10f) * 73856093 ^ Mathf.RoundToInt(p.z * 10f) * 19349663;
        Registry[Id] = this;
    }

    private void OnDestroy()
    {
        if (Registry.TryGetValue(Id, out FortuneWheel cur) && cur == this) Registry.Remove(Id);
    }

    private static Transform FindDeep(Transform t, string name)
    {
        if (t.name == name) return t;
        foreach (Transform ch in t)
        {
            Transform r = FindDeep(ch, name);
            if (r != null) return r;
        }
        return null;
    }

    private void Update()
    {
        if (_spinner == null || _spinning) return;
        _spinner.Rotate(Vector3.forward, IdleSpeed * Time.deltaTime, Space.Self);
    }

    /// <summary>Gewichteter Wurf. Gleiche Labels teilen sich ihre Felder,
    /// jeder Wert behaelt seinen Anteil.</summary>
    public static int RollSegment(System.Random rng)
    {
        Dictionary<string, int> counts = new Dictionary<string, int>();
        foreach (string label in Labels)
            counts[label] = counts.TryGetValue(label, out int c) ? c + 1 : 1;
        double roll = rng.NextDouble();
        double cum = 0.0;
        for (int i = 0; i < Labels.Length; i++)
        {
            // Each field adds its label's share divided by how often the label appears: a '1'
            // field adds 0.35 / 7 = 0.05, a '2' field 0.30 / 6 = 0.05. A roll of 0.07 passes field
            // 0 at 0.05 and stops at field 1 at 0.10.
            cum += LabelWeight[Labels[i]] / counts[Labels[i]];
            if (roll < cum) return i;
        }
        // The weights sum to 1, so this is reached only when rounding leaves the total just under
        // the roll; it returns the 'X' field.
        return Labels.Length - 1;
    }

    /// <summary>Auszahlung: Feldwert x 5 Chips. X = kein Gewinn.</summary>
    public static int Payout(int segment)
    {
        string label = Labels[Mathf.Clamp(segment, 0, Labels.Length - 1)];
        return label == "X" ? 0 : int.Parse(label) * ChipsPerPoint;
    }

    // ---------------------------------------------------------------- UI

    public bool IsInteractible(Character interactor)
    {
        return interactor != null
            && interactor.IsLocal
            && !_spinning
            && interactor.data != null && !interactor.data.dead && !interactor.data.fullyPassedOut;
    }

    public bool IsConstantlyInteractable(Character interactor) => IsInteractible(interactor);
    public float GetInteractTime(Character interactor) => 0.6f;
    public void Interact(Character interactor) { }

    public void Interact_CastFinished(Character interactor)
    {
        if (interactor == null || !interactor.IsLocal || _spinning) return;
        int wheelPrice = Stakes.WheelSpin;
        // Payment comes before the roll, so a player without enough chips gets a message and
        // nothing is sent or spun.
        if (!Wallet.TrySpend(wheelPrice)) { Toast.Show(Loc.T("toast.poor", wheelPrice), 2.5f); return; }

        int target = RollSegment(new System.Random(Guid.NewGuid().GetHashCode()));
        // Only the segment is shared; each device picks its own jitter, so resting angles differ
        // slightly while the field is the same.
        WheelNet.SendSpin(Id, target);
        StartCoroutine(Spin(target, mine: true));
    }

    public void CancelCast(Character interactor) { }
    public void ReleaseInteract(Character interactor) { }
    public void HoverEnter() { }
    public void HoverExit() { }
    public Vector3 Center() => transform.TransformPoint(new Vector3(0f, 2.15f, 0.2f));
    public Transform GetTransform() => transform;
    public string GetInteractionText() => _spinning ? Loc.T("wheel.busy")
        : Loc.T("wheel.spin", Stakes.WheelSpin, Wallet.Chips);
    public string GetName() => Loc.T("wheel.name");

    // ------------------------------------------------------------ Multiplayer

    /// <summary>Lauf eines Mitspielers nachspielen. Nur wer am Rad steht,
    /// zahlt; dreht das Rad hier schon, wird der Lauf uebergangen.</summary>
    public static void RemoteSpin(int id, int segment)
    {
        // Unknown Ids and wheels already spinning ignore the event; a replay passes mine false, so
        // it neither credits chips nor shows a toast.
        if (Registry.TryGetValue(id, out FortuneWheel wheel) && wheel != null && !wheel._spinning)
            wheel.StartCoroutine(wheel.Spin(segment, mine: false));
    }

    private IEnumerator Spin(int segment, bool mine)
    {
        _spinning = true;
        if (_spinner == null) { _spinning = false; yield break; }

        // Ziel ist die Feldmitte mit etwas Streuung, dazu fuenf volle Runden.
        float start = _spinner.localEulerAngles.z;
        float jitter = UnityEngine.Random.Range(-5f, 5f);
        float targetAngle = -(segment + 0.5f) * SegmentDeg + jitter;
        // Repeat brings the remaining turn into 0 to 360 and 1800 adds five full turns: start 100
        // and segment 3 without jitter give a target of -52.5, a delta of 207.5 + 1800 = 2007.5,
        // and a stop at 2107.5, which equals -52.5 modulo 360.
        float delta = Mathf.Repeat(targetAngle - start, 360f) + 1800f;

        float t = 0f;
        while (t < SpinSeconds)
        {
            t += Time.deltaTime;
            float p = Mathf.Clamp01(t / SpinSeconds);
            float eased = 1f - Mathf.Pow(1f - p, 4f);      // = 1 am Ende, kein Ueberschwingen
            float angle = start + delta * eased;
            Vector3 euler = _spinner.localEulerAngles;
            _spinner.localEulerAngles = new Vector3(euler.x, euler.y, angle);
            TickIfPassed(angle);
            yield return null;
        }

        int payout = Payout(segment);
        CasinoLog.Info(string.Format("[Wheel] Feld {0} ('{1}'){2}.",
            segment, Labels[segment], mine ? string.Format(", Auszahlung {0} Chips", payout) : ""));
        if (mine)
        {
            if (payout > 0) { Wallet.AddChips(payout); Toast.Show(Loc.T("wheel.win", payout), 2.5f); }
            else Toast.Show(Loc.T("wheel.lose"), 2.5f);
        }
        // Runs on every device; full volume only for payouts of 40 or more, which means the '10',
        // '20' and '50' fields.
        CasinoAudio.Play(_audio, payout > 0 ? CasinoAudio.Win : CasinoAudio.Lose, payout >= 40 ? 1f : 0.6f, 1f);
        yield return new WaitForSeconds(1.2f);
        _spinning = false;
    }

    private int _lastTickSegment = -1;
    private void TickIfPassed(float angle)
    {
        // Ein Tic je Feldwechsel.
        int segment = Mathf.FloorToInt(Mathf.Repeat(-angle, 360f) / SegmentDeg);
        // Segments are counted on the negated angle because targets are negative: angle -52.5
        // gives 52.5 / 15 = 3.5, floored to segment 3.
        if (segment != _lastTickSegment)
        {
            _lastTickSegment = segment;
            CasinoAudio.Play(_audio, CasinoAudio.Tick, 0.7f, UnityEngine.Random.Range(0.95f, 1.05f));
        }
    }
}
