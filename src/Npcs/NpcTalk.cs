/*
 * Makes an NPC interactable by the local player. At a cashier desk it forwards the interaction to
 * the desk; otherwise the NPC turns to the player, says the next line for his role key and
 * sometimes adds a gesture. Each instance keeps its own line counter.
 */
using Photon.Pun;
using Photon.Realtime;
using PeakCasino.Economy;
using PeakCasino.Localization;
using System;
using UnityEngine;
using Zorro.Core;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// A talking NPC: interacting makes him say his next line for his role, or, at a cashier desk, hands over to the desk.
    /// </summary>
    
    public sealed class NpcTalk : MonoBehaviour, IInteractible
    {
        public Cashier Desk;
        public string Role = "guest";
        public int LineCount = 4;

        private int _next;
        private NpcBody _body;

        private void Awake()
        {
            _body = GetComponent<NpcBody>();
            // Starting from an offset between 0 and 6 taken from the instance ID varies which line
            // each NPC says first.
            _next = Mathf.Abs(GetInstanceID()) % 7;
        }

        /// <summary>
        /// Blocked for remote characters and while a dialog is open.
        /// </summary>
        public bool IsInteractible(Character interactor) => interactor != null && interactor.IsLocal && !NpcDialog.IsOpen;

        public void Interact(Character interactor)
        {
            if (Desk != null) { Desk.Interact(interactor); return; }
            if (_body == null) return;
            // The counter wraps by LineCount, and Max guards against a count of zero; for example,
            // with _next 5 and 4 lines the key is npc.guest.1.
            string line = Loc.T($"npc.{Role}.{_next % Mathf.Max(1, LineCount)}");
            _next++;
            _body.LookAt(interactor.transform, 5f);
            _body.Say(line, 4f);
            // An occasional visible action besides the words.
            if (!_body.Sitting && UnityEngine.Random.value < 0.4f) _body.Gesture("PickUp");
        }

        public void HoverEnter() { }
        public void HoverExit() { }

        /// <summary>
        /// The interaction point is 1.4 units above the NPC's root.
        /// </summary>
        public Vector3 Center() => transform.position + Vector3.up * 1.4f;
        public Transform GetTransform() => transform;
        public string GetInteractionText() => Desk != null ? Loc.T("cashier.talk") : Loc.T("npc.talk");
        public string GetName() => _body != null ? _body.DisplayName : "NPC";
    }
}
