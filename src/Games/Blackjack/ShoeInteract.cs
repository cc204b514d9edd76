/*
 * Turns the card shoe into the Double control. On the local player's turn, a 0.4-second hold sends
 * PlayerAction.Double for Table.TurnSeat. CanDouble decides interactability, the prompt and the
 * finished cast, and needs a positive DoubleCost for that seat. Hovering tints the listed
 * renderers through one reused MaterialPropertyBlock.
 */
using Photon.Pun;
using PeakCasino.Economy;
using PeakCasino.Games.Blackjack.Localization;
using UnityEngine;

namespace PeakCasino.Games.Blackjack;

/// <summary>Kartenschuh: Halten verdoppelt im eigenen Zug den Einsatz (Double).</summary>
public class ShoeInteract : MonoBehaviour, IInteractibleConstant
{
    private const float CastSeconds = 0.4f;

    public BlackjackTable Table;
    public Renderer[] HoverRenderers; // leuchten beim Hovern
    private MaterialPropertyBlock _block;
    private bool _hovered;

    public bool holdOnFinish => false;

    /// <summary>Darf der eigene Zug verdoppelt werden?</summary>
    private bool CanDouble()
    {
        if (Table == null) return false;
        int seat = Table.TurnSeat;
        // A TurnSeat below zero means no seat is acting, so nothing can be doubled.
        if (seat < 0 || !Table.IsMyTurn(seat)) return false;
        // A DoubleCost of zero or less disables doubling for this seat.
        return Table.DoubleCost(seat) > 0;
    }

    /// <summary>
    /// Affordability only selects the prompt text and is not part of IsInteractible.
    /// </summary>
    private bool CanAfford() => Table != null && Wallet.Chips >= Table.DoubleCost(Table.TurnSeat);

    public bool IsInteractible(Character interactor)
    {
        if (interactor == null || !interactor.IsLocal) return false;
        if (interactor.data == null || interactor.data.dead || interactor.data.fullyPassedOut) return false;
        return CanDouble();
    }

    public void Interact(Character interactor) { }

    public void HoverEnter()
    {
        SetHover(true);
    }

    public void HoverExit()
    {
        SetHover(false);
    }

    private void SetHover(bool on)
    {
        // The _hovered flag skips repeated writes on duplicate enter or exit calls. With no
        // renderers the flag stays unchanged.
        if (_hovered == on || HoverRenderers == null) return;
        _hovered = on;
        _block ??= new MaterialPropertyBlock();
        // The block overrides _EmissionColor per renderer without creating material copies: a warm
        // glow while hovered, black otherwise.
        _block.SetColor("_EmissionColor", on ? new Color(0.4f, 0.3f, 0.1f) : Color.black);
        foreach (var r in HoverRenderers)
            if (r != null) r.SetPropertyBlock(_block);
    }

    public Vector3 Center() => transform.position;
    public Transform GetTransform() => transform;

    public string GetInteractionText()
    {
        if (Table == null || !CanDouble()) return Loc.T("interact.wait");
        int cost = Table.DoubleCost(Table.TurnSeat);
        if (!CanAfford()) return Loc.T("interact.bet.poor", cost);
        return Loc.T("interact.double", cost);
    }

    public string GetName() => Loc.T("shoe.name");

    // Doppeln ist eine bewusste Aktion und kostet Chips - 400 ms Halten,
    // damit niemand versehentlich verdoppelt.
    public bool IsConstantlyInteractable(Character interactor) => IsInteractible(interactor);
    public float GetInteractTime(Character interactor) => CastSeconds;

    public void Interact_CastFinished(Character interactor)
    {
        // CanDouble is checked again at cast end because the turn may have moved on during the
        // hold.
        if (interactor == null || !interactor.IsLocal || Table == null || !CanDouble()) return;
        Table.LocalAction(Table.TurnSeat, PlayerAction.Double);
    }

    public void CancelCast(Character interactor) { }
    public void ReleaseInteract(Character interactor) { }
}
