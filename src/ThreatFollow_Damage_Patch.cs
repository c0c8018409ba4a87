/*
 * Starts a temporary threat follow when a pawn takes damage or is downed, by postfixing the
 * matching Pawn_HealthTracker methods. Both postfixes read the tracker's pawn field through
 * Traverse and share one check: the matching setting must be on, and the pawn must be spawned and
 * belong to the player's faction.
 */
using HarmonyLib;
using Verse;
using RimWorld;

namespace FollowCam
{
    [HarmonyPatch(typeof(Pawn_HealthTracker), "PostApplyDamage")]
    public static class ThreatFollow_Damage_Patch
    {
        public static void Postfix(Pawn_HealthTracker __instance)
        {
            Pawn pawn = Traverse.Create(__instance)
                .Field("pawn")
                .GetValue<Pawn>();

            if (!ThreatFollowUtility.ShouldTriggerThreatFollow(pawn, FollowCamMod.Settings.AutoFollowOnDamage))
                return;

            // The cooldown and duration rules in StartTemporaryFollow still apply after this
            // check.
            FollowCamComp.Instance?.StartTemporaryFollow(pawn);
        }
    }

    [HarmonyPatch(typeof(Pawn_HealthTracker), "MakeDowned")]
    public static class ThreatFollow_Downed_Patch
    {
        public static void Postfix(Pawn_HealthTracker __instance)
        {
            Pawn pawn = Traverse.Create(__instance)
                .Field("pawn")
                .GetValue<Pawn>();

            if (!ThreatFollowUtility.ShouldTriggerThreatFollow(pawn, FollowCamMod.Settings.AutoFollowOnDowned))
                return;

            FollowCamComp.Instance?.StartTemporaryFollow(pawn);
        }
    }
    
    public static class ThreatFollowUtility
    {
        public static bool ShouldTriggerThreatFollow(Pawn pawn, bool settingEnabled)
        {
            if (!settingEnabled) return false;
            if (pawn == null) return false;
            if (!pawn.Spawned) return false;
            // Pawns of any other faction never trigger a follow.
            return pawn.Faction == Faction.OfPlayer;
        }
    }
}
