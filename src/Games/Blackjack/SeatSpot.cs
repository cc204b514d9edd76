/*
 * Handles a seat's betting spot. While bets are open, a quarter-second hold places one chip worth
 * Table.ChipValue through Table.LocalBet. While the table is Playing, the same hold on the local
 * player's turn sends Stand. The prompt text follows the same split. Alive requires a living,
 * local character both for interactability and when the cast finishes.
 */
using Photon.Pun;
using PeakCasino.Games.Blackjack.Localization;
using UnityEngine;

namespace PeakCasino.Games.Blackjack;

/// <summary>
/// Sitzplatz am Tisch: Halten setzt einen Jeton, waehrend des eigenen Zuges bedeutet
/// Halten Stand.
/// </summary>
public class SeatSpot : MonoBehaviour, IInteractibleConstant
{
    private const float CastSeconds = 0.25f;

    public BlackjackTable Table;
    public int Seat;
    public GameObject Highlight;

    public bool holdOnFinish => false;

    private bool Alive(Character interactor) =>
        interactor != null && interactor.IsLocal && Table != null &&
        interactor.data != null && !interactor.data.dead && !interactor.data.fullyPassedOut;

    public bool IsInteractible(Character interactor)
    {
        if (!Alive(interactor)) return false;
        // In any other phase the seat offers no interaction.
        return Table.BetsOpen || Table.IsMyTurn(Seat);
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
        BlackjackTable.Seat seat = Table.Seats[Seat];
        if (Table.State == BlackjackTable.TableState.Playing)
        {
            // During play only the player whose turn it is gets the Stand prompt, and everyone
            // else sees the wait text.
            if (!Table.IsMyTurn(Seat)) return Loc.T("interact.wait");
            return Loc.T("interact.stand", BlackjackRules.ValueText(seat.Cards));
        }
        int chip = Table.ChipValue;
        // CanLocalBet returns a Loc key as its reason. Only the 'taken' and 'poor' keys take an
        // argument: the holder's name or the chip value.
        if (!Table.CanLocalBet(Seat, out string reason))
            return reason == "interact.bet.taken" ? Loc.T(reason, seat.Name.ToUpperInvariant())
                 : reason == "interact.bet.poor" ? Loc.T(reason, chip)
                 : Loc.T(reason);
        // An empty seat or one held by someone else shows the plain bet prompt. The local holder
        // also sees the current total, so ChipValue 10 with seat.Chips 3 shows 30.
        if (seat.Chips <= 0 || seat.Actor != BlackjackNet.LocalActor) return Loc.T("interact.bet", chip);
        return Loc.T("interact.bet.more", chip, seat.Chips * chip);
    }

    public string GetName()
    {
        var seat = Table != null ? Table.Seats[Seat] : null;
        if (seat == null || !seat.Occupied) return Loc.T("seat.name", Seat + 1);
        // An occupied seat is named with the same 'taken' text the bet prompt uses.
        return Loc.T("interact.bet.taken", seat.Name.ToUpperInvariant());
    }

    // 250 ms Halten (IInteractibleConstant).
    public bool IsConstantlyInteractable(Character interactor) => IsInteractible(interactor);
    public float GetInteractTime(Character interactor) => CastSeconds;

    public void Interact_CastFinished(Character interactor)
    {
        if (!Alive(interactor)) return;
        // The state is checked again at cast end, so a hold that began during betting and ends
        // after play started sends Stand instead of a bet.
        if (Table.State == BlackjackTable.TableState.Playing)
        {
            Table.LocalAction(Seat, PlayerAction.Stand);
            return;
        }
        Table.LocalBet(Seat);
    }

    public void CancelCast(Character interactor) { }
    public void ReleaseInteract(Character interactor) { }
}
