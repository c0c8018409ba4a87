/*
 * Shows an alert naming the pawn the follow camera is tracking, but only while the persistent
 * follow status setting is on. It reads the shared component's FollowedPawn each time the game
 * asks for the label or the report.
 */
namespace FollowCam
{
    using RimWorld;
    using Verse;

    public class Alert_FollowingPawn : Alert
    {
        public override string GetLabel()
        {
            Pawn followedPawn = FollowCamComp.Instance?.FollowedPawn;
            if (followedPawn == null || followedPawn.DestroyedOrNull())
            {
                return null;
            }
            return "Stalking: " + followedPawn.LabelShort;
        }

        public override TaggedString GetExplanation()
        {
            return "Camera is currently following this pawn.";
        }

        public override AlertReport GetReport()
        {
            // 🔥 Disable alert if persistent mode is off
            if (!FollowCamMod.Settings.PersistentFollowStatus)
            {
                return false;
            }

            Pawn followedPawn = FollowCamComp.Instance?.FollowedPawn;
            // The report stays inactive for a destroyed pawn, even while the component still holds
            // a reference to it.
            return followedPawn != null && !followedPawn.DestroyedOrNull();
        }
    }
}
