/*
 * Adds a follow toggle button to every pawn's gizmo list by post-processing the enumerator that
 * Pawn.GetGizmos returns. The button stops the follow when this pawn is already followed.
 * Otherwise it starts a manual follow, and refuses when no camera mode is chosen in the settings.
 */
namespace FollowCam
{
    using System.Collections.Generic;
    using HarmonyLib;
    using RimWorld;
    using Verse;

    [HarmonyPatch(typeof(Pawn), nameof(Pawn.GetGizmos))]
    public static class PawnGetGizmosPatch
    {
        public static IEnumerable<Gizmo> Postfix(IEnumerable<Gizmo> __result, Pawn __instance)
        {
            // The original gizmos pass through first, so the toggle always appears last.
            foreach (Gizmo gizmo in __result)
            {
                yield return gizmo;
            }

            // Evaluated when the gizmos are built and captured by the action, so the label, icon
            // and click behaviour all agree within that list.
            bool isFollowed = FollowCamComp.Instance?.FollowedPawn == __instance;

            yield return new Command_Action
            {
                defaultLabel = isFollowed ? "Stop following" : "Follow pawn",
                defaultDesc = "Toggle follow camera for this pawn.",
                icon = isFollowed
                    ? FollowCamTex.StopFollowIcon
                    : FollowCamTex.FollowIcon,
                action = delegate
                {
                    if (isFollowed)
                    {
                        FollowCamComp.Instance?.StopFollowing();
                    }
                    else
                    {
                        if (!IsCameraModeConfigured())
                        {
                            Messages.Message(
                                "Follow Cam is not configured.\nChoose a camera mode in Mod Settings.",
                                MessageTypeDefOf.RejectInput,
                                historical: false
                            );
                            return;
                        }

                        // Sets the field directly instead of calling StartTemporaryFollow, so this
                        // follow has no end tick and no cooldown.
                        FollowCamComp.Instance.FollowedPawn = __instance;
                        
                        // 🔥 Only show message if persistent follow status is disabled
                        if (!FollowCamMod.Settings.PersistentFollowStatus)
                        {
                            // When that setting is on, the alert names the pawn instead of this
                            // message.
                            Messages.Message(
                                "Stalking: " + __instance.LabelShort,
                                MessageTypeDefOf.SilentInput,
                                historical: false
                            );
                        }
                    }
                }
            };
        }
        
        
        private static bool IsCameraModeConfigured()
        {
            // Checked before a manual follow, since a follow with no mode set would never move the
            // camera.
            return FollowCamMod.Settings.UseResponsiveFollow
                   || FollowCamMod.Settings.UseTimeBasedInterval
                   || FollowCamMod.Settings.UseDeadzoneFollow;
        }
    }
}
