using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// Dialog open => the cursor is released and the game's cursor handling is skipped.
    /// Closed => untouched: the game sets the lock itself.
    /// </summary>
    [HarmonyPatch(typeof(CursorHandler), "Update")]
    internal static class DialogCursorPatch
    {
        [HarmonyPrefix]
        private static bool Prefix()
        {
            if (!NpcDialog.IsOpen)
            {
                // Returning true runs the game's own Update.
                return true;
            }
            if (Cursor.lockState != CursorLockMode.None)
            {
                Cursor.lockState = CursorLockMode.None;
            }
            if (!Cursor.visible)
            {
                Cursor.visible = true;
            }
            // Skipping the original for this frame stops it from relocking the cursor while the
            // dialog is open.
            return false;
        }
    }

    /// <summary>
    /// Dialog open => character input is reset instead of sampled.
    /// Cached: the patch runs every frame.
    /// </summary>
    [HarmonyPatch(typeof(CharacterInput), "Sample")]
    internal static class DialogInputPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(CharacterInput __instance)
        {
            if (!NpcDialog.IsOpen)
            {
                return true;
            }
            // If the method lookup found nothing, input is left as it was but is still not
            // sampled.
            ResetInput?.Invoke(__instance, null);
            return false;
        }

        /// <summary>
        /// Resolved once when the type initialises, rather than on every frame.
        /// </summary>
        private static readonly MethodInfo? ResetInput =
            AccessTools.Method(typeof(CharacterInput), "ResetInput");
    }
}
