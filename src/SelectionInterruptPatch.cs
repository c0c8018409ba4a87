/*
 * A Harmony prefix on Selector.Select ends the current follow when the player selects a different
 * pawn. Selecting a non-pawn thing, or the followed pawn itself, leaves the follow running.
 */
using HarmonyLib;
using Verse;

namespace FollowCam
{
    [HarmonyPatch(typeof(RimWorld.Selector), nameof(RimWorld.Selector.Select))]
    public static class SelectionInterruptPatch
    {
        public static void Prefix(object obj)
        {
            FollowCamComp comp = FollowCamComp.Instance;
            if (comp == null)
                return;

            Pawn followed = comp.FollowedPawn;
            if (followed == null)
                return;

            if (obj is not Pawn selectedPawn)
                return;

            // If selecting the followed pawn, do not interrupt
            if (selectedPawn == followed)
                return;

            // Otherwise stop following
            comp.StopFollowing();
        }
    }
}
