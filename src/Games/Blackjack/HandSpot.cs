/*
 * Lets the local player draw a card by holding the interact key on a seat's hand zone during their
 * own turn, and otherwise shows that hand's value as a label. A quarter-second hold finishes the
 * cast, which sends PlayerAction.Hit through Table.LocalAction. Hovering toggles the optional
 * Highlight object.
 */
using PeakCasino.Games.Blackjack.Localization;
using UnityEngine;

namespace PeakCasino.Games.Blackjack;

/// <summary>Handzone eines Sitzplatzes - waehrend des eigenen Zuges ist sie aktiv (Hit).</summary>
public class HandSpot : MonoBehaviour, IInteractibleConstant
{
    private const float CastSeconds = 0.25f;

    public BlackjackTable Table;
    public int Seat;
    public GameObject Highlight;

    public bool holdOnFinish => false;

    public bool IsInteractible(Character interactor)
    {
        if (interactor == null || !interactor.IsLocal || Table == null) return false;
        // Dead or fully passed-out characters get no prompt at all.
        if (interactor.data == null || interactor.data.dead || interactor.data.fullyPassedOut) return false;
        // A seat that holds cards stays hoverable outside the local turn, so its value can be read
        // by anyone.
        return Table.IsMyTurn(Seat) || Table.Seats[Seat].Cards.Count > 0;
    }

    public void Interact(Character interactor) { }

    public void HoverEnter()
    {
        if (Highlight != null) Highlight.SetActive(true);
    }

    public void HoverExit()
    {
        if (Highlight != null) Highlight.SetActive(false);
    }

    public Vector3 Center() => transform.position;
    public Transform GetTransform() => transform;

    public string GetInteractionText()
    {
        if (Table == null) return string.Empty;
        var seat = Table.Seats[Seat];
        // The turn check comes first, so on the local turn the Hit prompt replaces the plain value
        // label.
        if (Table.IsMyTurn(Seat)) return Loc.T("interact.hit", BlackjackRules.ValueText(seat.Cards));
        if (seat.Cards.Count > 0) return Loc.T("interact.hand.value", seat.Name.ToUpperInvariant(), BlackjackRules.ValueText(seat.Cards));
        return Loc.T("interact.wait");
    }

    public string GetName()
    {
        var seat = Table != null ? Table.Seats[Seat] : null;
        // With no table, or with an unoccupied seat, the name falls back to the free-hand text.
        if (seat == null || !seat.Occupied) return Loc.T("hand.name.free");
        return Loc.T("hand.name", seat.Name.ToUpperInvariant());
    }

    // 250 ms Halten = Hit - bewusste Handlung statt Versehen (IInteractibleConstant).
    public bool IsConstantlyInteractable(Character interactor) => IsInteractible(interactor);
    public float GetInteractTime(Character interactor) => CastSeconds;

    public void Interact_CastFinished(Character interactor)
    {
        if (interactor == null || !interactor.IsLocal || Table == null) return;
        // The seat index is passed unchanged, so this zone always acts for its own Seat.
        Table.LocalAction(Seat, PlayerAction.Hit);
    }

    public void CancelCast(Character interactor) { }
    public void ReleaseInteract(Character interactor) { }
}
