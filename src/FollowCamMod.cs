/*
 * Registers the mod, loads the shared settings object into the static Settings field, and draws
 * the settings window. The window is built top to bottom in one Listing_Standard from four
 * collapsible sections. Each section writes straight into Settings fields by reference, so the
 * camera component sees changes at once. The checkbox handlers keep the three camera modes
 * mutually exclusive, and each mode's tuning slider appears only while that mode is on.
 */
using System;
using RimWorld;
using UnityEngine;
using Verse;

namespace FollowCam
{
    public class FollowCamMod : Mod
    {
        /// <summary>
        /// Filled in the constructor and read directly by the camera component, the patches and the
        /// alert.
        /// </summary>
        public static FollowCamSettings Settings;

        public FollowCamMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<FollowCamSettings>();
        }

        public override string SettingsCategory()
        {
            return "Follow Cam";
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new();
            // Sections draw in this fixed order, and a collapsed section returns early, so the
            // sections below it move up.
            listing.Begin(inRect);

            DrawCameraModesSection(listing);
            DrawInterruptionsSection(listing);
            DrawThreatFollowSection(listing);
            DrawNotificationsSection(listing);

            listing.End();
            base.DoSettingsWindowContents(inRect);
        }

        private void DrawCameraModesSection(Listing_Standard listing)
        {
            DrawSectionHeader(listing, ref Settings.ExpandCameraModes, "Camera Modes");

            if (!Settings.ExpandCameraModes)
                return;

            listing.Gap(4f);

            DrawResponsiveFollowMode(listing);
            listing.Gap(12f);

            DrawTimeBasedMode(listing);
            listing.Gap(12f);

            DrawDeadzoneMode(listing);

            listing.GapLine();
        }

        // ----------------------------
        // INDIVIDUAL CAMERA MODE SECTIONS
        // ----------------------------

        private void DrawResponsiveFollowMode(Listing_Standard listing)
        {
            // Remembering the previous value lets the code spot the click that turned the box on;
            // unticking it leaves all three modes off, and the Follow button then refuses to
            // start.
            bool wasEnabled = Settings.UseResponsiveFollow;

            listing.CheckboxLabeled(
                "Responsive Follow",
                ref Settings.UseResponsiveFollow
            );

            // Mutual exclusivity: disable others if this one was just enabled
            if (Settings.UseResponsiveFollow && !wasEnabled)
            {
                DisableOtherModes(responsive: true);
            }
        }

        private void DrawTimeBasedMode(Listing_Standard listing)
        {
            // Same on-transition check as the responsive checkbox.
            bool wasEnabled = Settings.UseTimeBasedInterval;

            listing.CheckboxLabeled(
                "Time-Based Interval",
                ref Settings.UseTimeBasedInterval
            );

            // Mutual exclusivity: disable others if this one was just enabled
            if (Settings.UseTimeBasedInterval && !wasEnabled)
            {
                DisableOtherModes(timeBased: true);
            }

            if (!Settings.UseTimeBasedInterval)
                return;

            listing.Label(
                $"Update interval: {Settings.TimeBasedIntervalSeconds:F1}s"
            );

            // Range is 0.1 to 50 seconds; at 0.1 s the interval rounds to 6 ticks.
            Settings.TimeBasedIntervalSeconds = listing.Slider(
                Settings.TimeBasedIntervalSeconds,
                0.1f,
                50f
            );
        }
        
        
        private void DrawDeadzoneMode(Listing_Standard listing)
        {
            // Labelled as a range-based interval, but it drives the deadzone mode, which snaps
            // only once the pawn is this far from the camera.
            bool wasEnabled = Settings.UseDeadzoneFollow;

            listing.CheckboxLabeled(
                "Range-Based Interval",
                ref Settings.UseDeadzoneFollow
            );

            // Mutual exclusivity: disable others if this one was just enabled
            if (Settings.UseDeadzoneFollow && !wasEnabled)
            {
                DisableOtherModes(deadzone: true);
            }

            if (!Settings.UseDeadzoneFollow)
                return;

            listing.Label(
                $"Deadzone range: {Settings.DeadzoneRange:F1}"
            );

            // The minimum is 1 unit, so this slider can never set the deadzone to zero.
            Settings.DeadzoneRange = listing.Slider(
                Settings.DeadzoneRange,
                1f,
                50f
            );
        }

        private void DrawInterruptionsSection(Listing_Standard listing)
        {
            DrawSectionHeader(listing, ref Settings.ShowAdvancedInterruptSettings, "Advanced Interruptions");

            if (!Settings.ShowAdvancedInterruptSettings)
                return;

            listing.Gap(4f);

            listing.CheckboxLabeled(
                "Interrupt follow on keyboard movement",
                ref Settings.InterruptOnKeyboardMove
            );

            listing.CheckboxLabeled(
                "Interrupt follow on zoom",
                ref Settings.InterruptOnZoom
            );

            listing.GapLine();
        }

        private void DrawThreatFollowSection(Listing_Standard listing)
        {
            DrawSectionHeader(listing, ref Settings.ExpandThreatAutoFollow, "Threat Auto-Follow");

            if (!Settings.ExpandThreatAutoFollow)
                return;

            listing.Gap(4f);

            listing.CheckboxLabeled(
                "Follow pawns on damage",
                ref Settings.AutoFollowOnDamage
            );

            listing.CheckboxLabeled(
                "Follow pawns when downed",
                ref Settings.AutoFollowOnDowned
            );

            // When neither trigger is on, the duration and cooldown controls are hidden but keep
            // their stored values.
            bool anyEnabled =
                Settings.AutoFollowOnDamage ||
                Settings.AutoFollowOnDowned;

            if (!anyEnabled)
            {
                listing.GapLine();
                return;
            }

            listing.Gap(12f);

            listing.Label(
                $"Threat follow duration: {Settings.ThreatFollowDuration:F1}s"
            );

            // Duration range is 1 to 60 seconds, that is 60 to 3600 ticks of temporary follow.
            Settings.ThreatFollowDuration = listing.Slider(
                Settings.ThreatFollowDuration,
                1f,
                60f
            );

            listing.Gap(12f);

            listing.CheckboxLabeled(
                "Use threat follow cooldown",
                ref Settings.UseThreatFollowCooldown
            );

            // The cooldown slider shows only while the cooldown is on, since the component ignores
            // the cooldown time otherwise.
            if (Settings.UseThreatFollowCooldown)
            {
                listing.Label(
                    $"Cooldown duration: {Settings.ThreatFollowCooldownSeconds:F1}s"
                );

                Settings.ThreatFollowCooldownSeconds = listing.Slider(
                    Settings.ThreatFollowCooldownSeconds,
                    1f,
                    60f
                );
            }

            listing.GapLine();
        }

        private void DrawNotificationsSection(Listing_Standard listing)
        {
            DrawSectionHeader(listing, ref Settings.ExpandNotifications, "Notifications");

            if (!Settings.ExpandNotifications)
                return;

            listing.Gap(4f);

            // Turning this on enables the follow alert and suppresses the message the Follow
            // button posts when a follow starts.
            listing.CheckboxLabeled(
                "Persistent follow status",
                ref Settings.PersistentFollowStatus
            );

            listing.GapLine();
        }

        private void DrawSectionHeader(Listing_Standard listing, ref bool expanded, string label)
        {
            // The arrow shows whether the section is open or closed; a click flips the bool by
            // reference, and because the flags live in Settings they are saved with the other
            // options.
            if (listing.ButtonText((expanded ? "▼ " : "► ") + label))
            {
                expanded = !expanded;
            }
        }
        
        /// <summary>
        /// Ensures only one camera mode is active at a time.
        /// Only one of the three can be enabled simultaneously.
        /// </summary>
        private void DisableOtherModes(bool responsive = false, bool timeBased = false, bool deadzone = false)
        {
            // The mode passed as true is left alone and the other two are cleared; this is called
            // only right after that mode was switched on.
            if (!responsive)
                Settings.UseResponsiveFollow = false;
            
            if (!timeBased)
                Settings.UseTimeBasedInterval = false;
            
            if (!deadzone)
                Settings.UseDeadzoneFollow = false;
        }
    }
}
