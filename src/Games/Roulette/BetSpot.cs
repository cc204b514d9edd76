/*
 * Lets the local, living player place a roulette bet on one table spot by holding interact for a
 * short cast. The prompt shows either why betting is blocked or the chip value, the player's
 * current stake on this spot and its payout. Hovering toggles an optional highlight object, and
 * the bet is sent to the table only when the cast finishes.
 */
using UnityEngine;

namespace PeakCasino.Games.Roulette
{
    /// <summary>
    /// One clickable betting spot on the table.
    /// </summary>
    public class BetSpot : MonoBehaviour, IInteractibleConstant, IInteractible
    {
        /// <summary>
        /// Hold time in seconds before Interact_CastFinished places the bet.
        /// </summary>
        const float CastSeconds = 0.25f;

        public RouletteTable Table;
        public byte Key;
        public GameObject Highlight;

        public bool holdOnFinish => false;

        public bool IsInteractible(Character interactor)
        {
            // Only the local player's own character may bet, so remote characters never get this
            // prompt.
            if (interactor == null || !interactor.IsLocal || Table == null) return false;
            if (interactor.data == null || interactor.data.dead || interactor.data.fullyPassedOut) return false;
            return Table.BetsOpen;
        }

        /// <summary>
        /// Left empty: a bet is placed only in Interact_CastFinished, after the cast time has run.
        /// </summary>
        public void Interact(Character interactor) { }

        public void HoverEnter() { if (Highlight != null) Highlight.SetActive(true); }
        public void HoverExit() { if (Highlight != null) Highlight.SetActive(false); }

        public Vector3 Center() => transform.position;
        public Transform GetTransform() => transform;

        public string GetInteractionText()
        {
            if (Table == null) return string.Empty;

            // While nothing may be bet, the prompt is the reason - which beats a silent dead button.
            if (!Table.CanLocalBet(out var blocker))
                return Localization.Loc.T(blocker);

            int chip = Table.ChipValue;
            int mine = Table.ChipsOf(RouletteNet.LocalActor, Key);
            int odds = RouletteRules.Payout(Key);

            // Example: with a chip value of 10 and 3 already on this spot, 30 is passed as the
            // second placeholder.
            return mine <= 0
                ? Localization.Loc.T("interact.bet", chip, odds)
                : Localization.Loc.T("interact.bet.more", chip, mine * chip, odds);
        }

        public string GetName() => RouletteRules.Name(Key);

        public bool IsConstantlyInteractable(Character interactor) => IsInteractible(interactor);

        public float GetInteractTime(Character interactor) => CastSeconds;

        public void Interact_CastFinished(Character interactor)
        {
            if (interactor == null || !interactor.IsLocal || Table == null) return;
            Table.LocalBet(Key);
        }

        public void CancelCast(Character interactor) { }

        public void ReleaseInteract(Character interactor) { }
    }
}
