/*
 * Makes the dealer's hand hoverable so the local player can read its value, while interacting does
 * nothing.
 */
using Photon.Pun;
using PeakCasino.Games.Blackjack.Localization;
using UnityEngine;

namespace PeakCasino.Games.Blackjack;

/// <summary>Interaktionspunkt der Dealerhand: zeigt deren (sichtbaren) Wert an.</summary>
public class DealerSpot : MonoBehaviour, IInteractible
{
    public BlackjackTable Table;

    public bool IsInteractible(Character interactor)
    {
        if (interactor == null || !interactor.IsLocal || Table == null) return false;
        // The prompt appears only once the dealer holds at least one card.
        return Table.DealerCards.Count > 0;
    }
    public void Interact(Character interactor) { }
    public void HoverEnter() { }
    public void HoverExit() { }
    public Vector3 Center() => transform.position;
    public Transform GetTransform() => transform;

    public string GetInteractionText()
    {
        if (Table == null || Table.DealerCards.Count == 0) return string.Empty;
        // HoleRevealed picks between the 'value' and 'shows' texts, and both are filled with
        // DealerVisibleText().
        return Loc.T(Table.HoleRevealed ? "interact.dealer.value" : "interact.dealer.shows", Table.DealerVisibleText());
    }

    public string GetName() => Loc.T("dealer.name");
}
