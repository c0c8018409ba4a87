/*
 * Stores every Follow Cam option as public fields that the settings window edits by reference and
 * the camera code reads each tick. ExposeData saves and loads each field under a key equal to its
 * name, including which sections of the settings window are expanded.
 */
using Verse;

namespace FollowCam
{
    public class FollowCamSettings : ModSettings
    {
        // -------------------------
        // BEST CAMERA MODE OPTIONS
        // -------------------------
        public bool UseResponsiveFollow = false;
        /// <summary>
        /// Like the responsive flag, this starts off; with all three modes off, the Follow button
        /// refuses to start a follow.
        /// </summary>
        public bool UseTimeBasedInterval = false;
        public bool UseDeadzoneFollow = false;
        
        /// <summary>
        /// Seconds between time-based jumps; the camera converts this to ticks at 60 per second, so
        /// 5 gives 300.
        /// </summary>
        public float TimeBasedIntervalSeconds = 5f;
        /// <summary>
        /// Distance in map units from the camera root to the pawn at which deadzone mode snaps.
        /// </summary>
        public float DeadzoneRange = 12f;


        // Interruption settings
        public bool InterruptOnKeyboardMove = true;
        public bool InterruptOnZoom = false;

        // Threat/damage follow
        public bool AutoFollowOnDamage = true;
        public bool AutoFollowOnDowned = true;
        
        public float ThreatFollowDuration = 10f;
        public bool UseThreatFollowCooldown = true;
        public float ThreatFollowCooldownSeconds = 5f;
        
        // Alert/notification settings
        public bool PersistentFollowStatus = false;
        
        // Collapsible sections - expansion state
        public bool ExpandCameraModes = true;
        /// <summary>
        /// Expansion flags for the collapsible sections; only the camera modes section starts open.
        /// </summary>
        public bool ShowAdvancedInterruptSettings = false;
        public bool ExpandThreatAutoFollow = false;
        public bool ExpandNotifications = false;


        /// <summary>
        /// The defaults given here match the field initializers, so a key missing on load yields
        /// the same value a fresh install has; keys without a default fall back to false.
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Values.Look(ref UseResponsiveFollow, "UseResponsiveFollow");
            Scribe_Values.Look(ref UseTimeBasedInterval, "UseTimeBasedInterval");        
            Scribe_Values.Look(ref UseDeadzoneFollow, "UseDeadzoneFollow");
            
            Scribe_Values.Look(ref TimeBasedIntervalSeconds,"TimeBasedIntervalSeconds", 5f);
            Scribe_Values.Look(ref DeadzoneRange,"DeadzoneRange",12f);
            
            Scribe_Values.Look(ref InterruptOnKeyboardMove, "InterruptOnKeyboardMove", true);
            Scribe_Values.Look(ref InterruptOnZoom, "InterruptOnZoom");
            
            Scribe_Values.Look(ref AutoFollowOnDamage, "AutoFollowOnDamage", true);
            Scribe_Values.Look(ref AutoFollowOnDowned, "AutoFollowOnDowned", true);
            
            Scribe_Values.Look(ref ThreatFollowDuration, "ThreatFollowDuration", 10f);            
            Scribe_Values.Look(ref UseThreatFollowCooldown,"UseThreatFollowCooldown", true);
            Scribe_Values.Look(ref ThreatFollowCooldownSeconds, "ThreatFollowCooldownSeconds", 5f);
            
            Scribe_Values.Look(ref PersistentFollowStatus, "PersistentFollowStatus");
            
            // Collapsible section states
            Scribe_Values.Look(ref ExpandCameraModes, "ExpandCameraModes", true);
            Scribe_Values.Look(ref ShowAdvancedInterruptSettings, "ShowAdvancedInterruptSettings", false);
            Scribe_Values.Look(ref ExpandThreatAutoFollow, "ExpandThreatAutoFollow", false);
            Scribe_Values.Look(ref ExpandNotifications, "ExpandNotifications", false);

            base.ExposeData();
        }
    }
}
