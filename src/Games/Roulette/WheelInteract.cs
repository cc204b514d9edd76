/*
 * Hold-to-spin control on the wheel for the game's constant-interaction system. It is only
 * interactible for a local, living, conscious character while the table's bets are open. After
 * holding for CastSeconds, Interact_CastFinished asks the table to spin. Hover enter and exit
 * light the wheel renderers through one shared property block, and the prompt text follows the
 * table's state and bets through Loc.
 */
using UnityEngine;

namespace PeakCasino.Games.Roulette
{
    /// <summary>
    /// Interaktion am Rad: gedrückt halten, nach der Cast-Zeit wird ein Dreh angefordert.
    /// </summary>
    public class WheelInteract : MonoBehaviour, IInteractibleConstant
    {
        private const float CastSeconds = 0.6f;
        /// <summary>Zugehoeriger Tisch.</summary>
        public RouletteTable Table;
        /// <summary>Rad-Renderer - für den Hover-Glow.</summary>
        public Renderer[] HoverRenderers;
        private MaterialPropertyBlock _block;
        private bool _hovered;
        /// <summary>
        /// The hold does not stay active after the cast completes.
        /// </summary>
        public bool holdOnFinish => false;

        public bool IsInteractible(Character interactor)
        {
            if (interactor == null || !interactor.IsLocal || Table == null) return false;
            if (interactor.data == null || interactor.data.dead || interactor.data.fullyPassedOut) return false;
            return Table.BetsOpen;
        }

        /// <summary>
        /// A plain press does nothing; the spin only comes from a finished cast.
        /// </summary>
        public void Interact(Character interactor) { }

        public void HoverEnter() => SetHover(true);
        public void HoverExit() => SetHover(false);

        /// <summary>Hover-Glow an/aus ueber einen gemeinsamen PropertyBlock an den Rad-Renderern.</summary>
        private void SetHover(bool on)
        {
            // Repeated enter or exit calls are ignored. With no renderers, nothing happens and the
            // hover flag is left unchanged.
            if (_hovered == on || HoverRenderers == null) return;
            _hovered = on;
            if (_block == null) _block = new MaterialPropertyBlock();
            // One block is reused for on and off. Turning it off writes black emission back
            // instead of clearing the block, and SetPropertyBlock replaces any other block values
            // on these renderers.
            _block.SetFloat("_Interactable", on ? 1f : 0f);
            _block.SetColor("_EmissionColor", on ? new Color(0.4f, 0.3f, 0.1f) : Color.black);
            foreach (Renderer r in HoverRenderers) if (r != null) r.SetPropertyBlock(_block);
        }

        public Vector3 Center() => transform.position;
        public Transform GetTransform() => transform;

        public string GetInteractionText()
        {
            if (Table == null) return string.Empty;
            // Busy is checked before bets, so a spinning table reads "busy" even though it has
            // bets.
            if (Table.State == RouletteTable.TableState.Spinning || Table.State == RouletteTable.TableState.Result)
                return Localization.Loc.T("interact.spin.busy");
            if (!Table.HasBets) return Localization.Loc.T("interact.spin.nobets");
            return Localization.Loc.T("interact.spin");
        }

        public string GetName() => Localization.Loc.T("wheel.name");
        public bool IsConstantlyInteractable(Character interactor) => IsInteractible(interactor);
        /// <summary>
        /// Fixed hold time of 0.6 s for every character.
        /// </summary>
        public float GetInteractTime(Character interactor) => CastSeconds;

        public void Interact_CastFinished(Character interactor)
        {
            // Rechecks the local character only; whether a spin may start is left to RequestSpin.
            if (interactor == null || !interactor.IsLocal || Table == null) return;
            Table.RequestSpin();
        }

        public void CancelCast(Character interactor) { }
        public void ReleaseInteract(Character interactor) { }
    }
}
