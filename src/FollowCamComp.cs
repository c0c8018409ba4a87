/*
 * Holds the camera-follow state for a running game and, on each game tick, moves the camera to the
 * followed pawn using whichever of the three modes the settings enable. A tick first ends an
 * expired threat follow. It then drops the follow on keyboard or scroll input, or when the pawn is
 * gone, and only then repositions the camera. Other classes reach it through the static Instance
 * and set FollowedPawn directly or through StartTemporaryFollow. They clear it through
 * StopFollowing.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace FollowCam
{
    public class FollowCamComp : GameComponent
    {
        /// <summary>
        /// Set by the constructor, so it points at the component of the most recently constructed
        /// game; the patches and the alert all go through it.
        /// </summary>
        public static FollowCamComp Instance;
        public Pawn FollowedPawn;

        /// <summary>
        /// Next game tick at which time-based mode may move the camera; it starts at 0 and goes
        /// back to 0 when a follow starts or stops, so each follow's first check moves the camera
        /// at once.
        /// </summary>
        private int nextUpdateTick;
        private int temporaryFollowEndTick;
        private bool temporaryThreatFollow;

        /// <summary>
        /// Last tick a threat follow started for each pawn; entries are written only while the
        /// cooldown setting is on and are never removed here.
        /// </summary>
        private readonly Dictionary<Pawn, int> lastThreatFollowTicks = new();

        public FollowCamComp(Game game)
        {
            Instance = this;
        }

        public override void GameComponentTick()
        {
            // Runs before the null check so that an expired threat follow is cleared before this
            // tick could move the camera.
            HandleTemporaryThreatFollow();

            if (FollowedPawn == null)
                return;

            if (ShouldInterruptFollow())
            {
                StopFollowing();
                return;
            }

            if (FollowedPawn.DestroyedOrNull())
            {
                StopFollowing();
                return;
            }

            UpdateCameraPosition();
        }

        // ------------------------------
        // THREAT / TEMPORARY AUTO-FOLLOW
        // ------------------------------

        /// <summary>
        /// Temporarily starts following a pawn (used for auto-follow on damage/downed)
        /// </summary>
        public void StartTemporaryFollow(Pawn pawn)
        {
            if (pawn == null)
                return;

            // 🔥 Cooldown check (optional)
            if (FollowCamMod.Settings.UseThreatFollowCooldown)
            {
                // A pawn still on cooldown leaves the current follow untouched; otherwise the
                // start tick is recorded before the follow begins.
                if (IsThreatFollowOnCooldown(pawn))
                    return;

                // Mark cooldown
                lastThreatFollowTicks[pawn] = Find.TickManager.TicksGame;
            }

            FollowedPawn = pawn;
            temporaryThreatFollow = true;
            nextUpdateTick = 0;

            // Seconds become ticks at 60 per second, so the default of 10 s ends the follow 600
            // ticks after it starts.
            temporaryFollowEndTick =
                Find.TickManager.TicksGame +
                Mathf.RoundToInt(FollowCamMod.Settings.ThreatFollowDuration * 60f);
            
            Messages.Message(
                "Threat detected: " + pawn.LabelShort,
                MessageTypeDefOf.SilentInput,
                historical: false
            );
        }

        public void StopFollowing()
        {
            FollowedPawn = null;
            // Also resets the threat flag, so a stopped follow has no expiry left pending.
            temporaryThreatFollow = false;
            nextUpdateTick = 0;
        }

        /// <summary>
        /// Stops temporary follow after its configured duration expires
        /// </summary>
        private void HandleTemporaryThreatFollow()
        {
            if (!temporaryThreatFollow)
                return;

            if (Find.TickManager.TicksGame >= temporaryFollowEndTick)
            {
                StopFollowing();
            }
        }

        /// <summary>
        /// Returns true if the pawn triggered threat follow recently
        /// and is still under cooldown
        /// </summary>
        private bool IsThreatFollowOnCooldown(Pawn pawn)
        {
            if (!lastThreatFollowTicks.TryGetValue(pawn, out int lastTick))
                return false;

            int cooldownTicks =
                Mathf.RoundToInt(FollowCamMod.Settings.ThreatFollowCooldownSeconds * 60f);

            // Example: a cooldown of 5 s is 300 ticks; a follow started at tick 1000 blocks this
            // pawn until tick 1300, when elapsed equals the cooldown and the check turns false.
            int elapsed = Find.TickManager.TicksGame - lastTick;

            return elapsed < cooldownTicks;
        }

        // ------------------------------
        // INTERRUPTIONS
        // ------------------------------

        /// <summary>
        /// Checks input-based follow interruptions (keyboard movement and zoom)
        /// </summary>
        private bool ShouldInterruptFollow()
        {
            // Keyboard camera movement
            if (FollowCamMod.Settings.InterruptOnKeyboardMove)
            {
                // Held keys count, so any tick on which WASD or an arrow key is down ends the
                // follow.
                if (
                    Input.GetKey(KeyCode.W) ||
                    Input.GetKey(KeyCode.A) ||
                    Input.GetKey(KeyCode.S) ||
                    Input.GetKey(KeyCode.D) ||
                    Input.GetKey(KeyCode.UpArrow) ||
                    Input.GetKey(KeyCode.DownArrow) ||
                    Input.GetKey(KeyCode.LeftArrow) ||
                    Input.GetKey(KeyCode.RightArrow)
                )
                {
                    return true;
                }
            }

            // Zoom interruption
            if (FollowCamMod.Settings.InterruptOnZoom)
            {
                // Any scroll in either direction on this tick counts as zoom.
                if (Mathf.Abs(Input.mouseScrollDelta.y) > 0f)
                {
                    return true;
                }
            }

            return false;
        }

        // ------------------------------
        // CAMERA LOGIC
        // ------------------------------

        private void UpdateCameraPosition()
        {
            // The checks run in order, so if several mode flags were set, responsive wins over
            // time-based, which wins over deadzone; with none set the camera stays put.
            Vector3 targetPos = FollowedPawn.DrawPos;

            if (FollowCamMod.Settings.UseResponsiveFollow)
            {
                UpdateResponsiveFollowCamera(targetPos);
            }
            else if (FollowCamMod.Settings.UseTimeBasedInterval)
            {
                UpdateTimeBasedCamera(targetPos);
            }
            else if (FollowCamMod.Settings.UseDeadzoneFollow)
            {
                UpdateDeadzoneCamera(targetPos);
            }
        }

        /// <summary>
        /// Moves the camera onto the target every tick
        /// </summary>
        private void UpdateResponsiveFollowCamera(Vector3 targetPos)
        {
            Vector3 current = GetCameraPosition();

            // Skips the write when the camera is already within 0.01 units of the pawn.
            if (Vector3.Distance(current, targetPos) < 0.01f)
                return;

            SetCameraPosition(targetPos);
        }

        /// <summary>
        /// Jumps camera every N seconds (configurable)
        /// </summary>
        private void UpdateTimeBasedCamera(Vector3 targetPos)
        {
            // Moves at most once per interval: with 5 s the camera jumps to the pawn, then waits
            // 300 ticks before the next jump.
            if (Find.TickManager.TicksGame < nextUpdateTick)
                return;

            nextUpdateTick =
                Find.TickManager.TicksGame +
                Mathf.RoundToInt(FollowCamMod.Settings.TimeBasedIntervalSeconds * 60f);

            SetCameraPosition(targetPos);
        }
        
        private void UpdateDeadzoneCamera(Vector3 targetPos)
        {
            float distance = Vector3.Distance(GetCameraPosition(), targetPos);

            // Example: with a range of 12, a pawn 13 units from the camera root triggers a snap,
            // while one 11 units away leaves the camera still.
            if (distance >= FollowCamMod.Settings.DeadzoneRange)
            {
                SetCameraPosition(targetPos);
            }
        }
        
        
        
        
        // -------------------------------------------------
        // CAMERA ACCESS (HARMONY TRAVERSE – REQUIRED)
        // -------------------------------------------------

        private Vector3 GetCameraPosition()
        {
            // Reads the CameraDriver field named rootPos by reflection; the follow modes compare
            // the pawn's position against this value.
            return Traverse
                .Create(Find.CameraDriver)
                .Field("rootPos")
                .GetValue<Vector3>();
        }

        private float GetCameraSize()
        {
            return Traverse
                .Create(Find.CameraDriver)
                .Field("rootSize")
                .GetValue<float>();
        }

        private void SetCameraPosition(Vector3 position)
        {
            // Passes the current rootSize back so that moving the camera keeps the player's zoom
            // level.
            Find.CameraDriver.SetRootPosAndSize(
                position,
                GetCameraSize()
            );
        }
    }
}
