/*
 * Drives the FollowCam mod end to end through GameHost, sending the typed commands a player would
 * send and checking the text the host prints. The constructor clears held keys and loads the mod
 * into a fresh host with its own temporary settings folder. Run feeds commands to Execute inside
 * Capture, which redirects the console so that each assertion sees only that step's output.
 * Settings and Followed read FollowCamMod.Settings and FollowCamComp.Instance.FollowedPawn
 * directly, and many tests set settings in code instead of through the window.
 */
using System.Xml;
using FollowCam;
using FollowCamHost;
using UnityEngine;
using Verse;
using Xunit;

// The mod keeps static state (its settings, the component's Instance, patches applied once).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FollowCam.Tests
{
    /// <summary>Each test loads the mod into a new host, with a new game and an empty settings folder.</summary>
    public class FollowCamTests
    {
        private readonly string settingsFolder = Directory.CreateTempSubdirectory().FullName;
        private readonly string loadOutput;
        private GameHost host;

        public FollowCamTests()
        {
            // Input's held keys are static and outlive a test, so a key left held, as in the key W
            // case, would otherwise interrupt the next test's follow.
            Input.HeldKeys.Clear();
            loadOutput = Load();
        }

        private static FollowCamSettings Settings => FollowCamMod.Settings;
        private static Pawn Followed => FollowCamComp.Instance.FollowedPawn;

        /// <summary>
        /// Reloading builds a new Game and new Mod instances over the same settings folder; the
        /// round-trip test relies on this to read back what close wrote.
        /// </summary>
        private string Load() => Capture(() => host = new GameHost(GameHost.FindModFolder(), settingsFolder));

        private string Run(params string[] lines) => Capture(() => Array.ForEach(lines, line => host.Execute(line)));

        private static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Ann is followed at (x, 0, z), and Bob is left at the origin as a second pawn for tests
        /// that select or damage someone else.
        /// </summary>
        private void FollowAnn(float x = 10f, float z = 20f) =>
            Run($"pawn Ann {x} {z}", "pawn Bob 0 0", "press Ann Follow pawn");

        [Fact]
        public void LoadsTheModWithItsPatchesIconsAndSettings()
        {
            Assert.Contains("Loaded mod: Follow Cam", loadOutput);
            foreach (string method in new[] { "Pawn.GetGizmos", "Selector.Select", "Pawn_HealthTracker.PostApplyDamage", "Pawn_HealthTracker.MakeDowned" })
                Assert.Contains("Patched: " + method, loadOutput);
            Assert.Contains("FollowIcon: found UI/follow", loadOutput);
            Assert.Contains("StopFollowIcon: found UI/nt", loadOutput);
            Assert.NotNull(Settings);
        }

        [Fact]
        public void EnablingACameraModeClearsTheOthersAndShowsOnlyItsSlider()
        {
            Run("settings", "click Responsive Follow");
            // Only this click's output is checked: its second draw shows the window after
            // Time-Based has taken over from Responsive.
            string window = Run("click Time-Based Interval");

            Assert.Contains("[ ] Responsive Follow", window);
            Assert.Contains("[x] Time-Based Interval", window);
            Assert.Contains("Update interval: 5.0s", window);
            Assert.DoesNotContain("Deadzone range", window);
        }

        [Fact]
        public void SettingsWrittenOnCloseAreReadBackAndAMissingKeyGivesItsDefault()
        {
            // Advanced Interruptions is clicked first to show its checkboxes. The keyboard click
            // turns that interruption off, since it is on by default, which the key W case relies
            // on; so once its key is removed, the true read back can only be the default.
            Run("settings", "click Range-Based Interval", "slide Deadzone 20", "click Advanced Interruptions",
                "click Interrupt follow on keyboard movement", "close");
            string file = Directory.GetFiles(settingsFolder).Single();
            XmlDocument document = new();
            document.Load(file);
            document.DocumentElement.RemoveChild(document.DocumentElement["InterruptOnKeyboardMove"]);
            document.Save(file);

            Load();

            Assert.True(Settings.UseDeadzoneFollow);
            Assert.Equal(20f, Settings.DeadzoneRange);
            Assert.True(Settings.InterruptOnKeyboardMove);
        }

        [Fact]
        public void FollowGizmoRefusesWithoutAModeThenStartsAndStopsAFollow()
        {
            Run("pawn Ann 1 1");
            Assert.Contains("Message [RejectInput]: Follow Cam is not configured.", Run("press Ann Follow pawn"));
            Assert.Null(Followed);

            // With a mode set in code, the same press now starts the follow, and the gizmo turns
            // into its stop form.
            Settings.UseResponsiveFollow = true;
            Assert.Contains("Message [SilentInput]: Stalking: Ann", Run("press Ann Follow pawn"));
            Assert.Equal("Ann", Followed.LabelShort);
            Assert.Contains("Gizmo: Stop following - Toggle follow camera for this pawn. (icon UI/nt)", Run("gizmos Ann"));

            Run("press Ann Stop following");
            Assert.Null(Followed);
        }

        [Fact]
        public void CameraMovesToTheFollowedPawnAndKeepsTheZoom()
        {
            Settings.UseResponsiveFollow = true;
            FollowAnn();

            Assert.Contains("Camera at (10.0, 0.0, 20.0), size 30.", Run("zoom 30", "tick", "camera"));
        }

        [Theory]
        [InlineData("key W")]
        [InlineData("scroll 1")]
        [InlineData("select Bob")]
        [InlineData("destroy Ann")]
        public void EachInterruptionEndsTheFollow(string interruption)
        {
            Settings.UseResponsiveFollow = true;
            Settings.InterruptOnZoom = true;
            FollowAnn();

            Run(interruption, "tick");

            Assert.Null(Followed);
        }

        [Fact]
        public void KeysAndScrollAreIgnoredWhileTheirSettingsAreOffAndReselectingKeepsTheFollow()
        {
            Settings.UseResponsiveFollow = true;
            Settings.InterruptOnKeyboardMove = false;
            FollowAnn();

            // Each of these is expected to be ignored: the arrow key with keyboard interruption
            // off, the scroll with zoom interruption left at its default, and selecting Ann again.
            Run("key UpArrow", "scroll -2", "select Ann", "tick");
            // Selecting something that is not a pawn is done in code, because the select command
            // takes only pawn names; the follow is expected to survive this too.
            Find.Selector.Select(new object());
            Run("tick");

            Assert.Equal("Ann", Followed.LabelShort);
        }

        [Fact]
        public void DamageStartsAThreatFollowThatEndsAfterItsDuration()
        {
            Assert.Contains("Message [SilentInput]: Threat detected: Ann", Run("pawn Ann 5 5", "damage Ann 1"));
            // The damage lands at tick 0, so after 599 ticks the threat follow is still on, and
            // the 600th tick ends it.
            Run("tick 599");
            Assert.Equal("Ann", Followed.LabelShort);

            Run("tick");
            Assert.Null(Followed);
        }

        [Fact]
        public void ThreatFollowCooldownBlocksUntilItHasElapsedAndNotWhenOff()
        {
            // The first hit at tick 0 starts a cooldown: at tick 299 a second hit is ignored, and
            // at tick 300 one is taken.
            Run("pawn Ann 5 5", "damage Ann 1", "tick 299");
            Assert.DoesNotContain("Threat detected", Run("damage Ann 1"));
            Assert.Contains("Threat detected", Run("tick", "damage Ann 1"));

            Settings.UseThreatFollowCooldown = false;
            Assert.Contains("Threat detected", Run("damage Ann 1"));
        }

        [Theory]
        [InlineData("damage Ann 1", false, "player")]
        [InlineData("damage Ann 1", true, "other")]
        [InlineData("destroy Ann\ndamage Ann 1", true, "player")]
        public void ThreatFollowNeedsTheSettingASpawnedPawnAndThePlayersFaction(string commands, bool damageSetting, string faction)
        {
            Settings.AutoFollowOnDamage = damageSetting;
            Run($"pawn Ann 5 5 {faction}");

            Run(commands.Split('\n'));

            Assert.Null(Followed);
        }

        [Fact]
        public void DowningStartsAThreatFollowWithTheDamageTriggerOff()
        {
            Settings.AutoFollowOnDamage = false;

            // 70 damage takes Ann from 100 to 30 hit points, the downing threshold, so the follow
            // here can only come from the downing trigger.
            string output = Run("pawn Ann 5 5", "damage Ann 70");

            Assert.Contains("Ann is downed.", output);
            Assert.Contains("Threat detected: Ann", output);
        }

        [Fact]
        public void AlertNamesThePawnOnlyWhilePersistentStatusIsOnAndReplacesTheMessage()
        {
            Settings.UseResponsiveFollow = true;
            FollowAnn();
            Assert.Empty(Run("alerts"));

            Settings.PersistentFollowStatus = true;
            Assert.Contains("Alert: Stalking: Ann - Camera is currently following this pawn.", Run("alerts"));
            Assert.DoesNotContain("Stalking", Run("press Ann Stop following", "press Ann Follow pawn"));
        }

        [Fact]
        public void ModePrecedenceIsResponsiveThenTimeBasedThenDeadzone()
        {
            Settings.UseResponsiveFollow = Settings.UseTimeBasedInterval = Settings.UseDeadzoneFollow = true;
            FollowAnn();
            // A one-unit move is followed at once, which only the responsive mode does: the
            // deadzone range is 12, and the time-based interval has not run out.
            Run("tick", "move Ann 11 20");
            Assert.Contains("Camera at (11.0, 0.0, 20.0)", Run("tick", "camera"));

            Settings.UseResponsiveFollow = false;
            // With responsive off, a 29-unit move, well past the deadzone range of 12, still
            // leaves the camera at 11, so time-based is expected to win over deadzone.
            Run("tick", "move Ann 40 20");
            Assert.Contains("Camera at (11.0, 0.0, 20.0)", Run("tick", "camera"));
        }

        [Fact]
        public void TimeBasedModeMovesThenWaitsItsInterval()
        {
            Settings.UseTimeBasedInterval = true;
            FollowAnn();
            // The first tick moves the camera onto Ann at (10, 20). The move to (30, 30) then
            // waits 300 ticks from that move, five seconds at the game's 60 ticks a second.
            Run("tick", "move Ann 30 30");

            Assert.Contains("Camera at (10.0, 0.0, 20.0)", Run("tick 299", "camera"));
            Assert.Contains("Camera at (30.0, 0.0, 30.0)", Run("tick", "camera"));

            // A threat follow, and a follow started after a stop, each move the camera at once.
            Assert.Contains("Camera at (0.0, 0.0, 0.0)", Run("damage Bob 10", "tick", "camera"));
            Assert.Contains("Camera at (30.0, 0.0, 30.0)", Run("select Ann", "press Ann Follow pawn", "tick", "camera"));
        }

        [Fact]
        public void DeadzoneModeMovesAtItsRangeButNotBelowIt()
        {
            Settings.UseDeadzoneFollow = true;
            // The camera starts at the origin, so Ann at 11.9 is inside the default range of 12
            // and the camera stays; at exactly 12 it moves.
            FollowAnn(11.9f, 0f);

            Assert.Contains("Camera at (0.0, 0.0, 0.0)", Run("tick", "camera"));
            Assert.Contains("Camera at (12.0, 0.0, 0.0)", Run("move Ann 12 0", "tick", "camera"));
        }

        [Fact]
        public void SectionButtonsHideTheirSectionsAndThreatControlsNeedATrigger()
        {
            Run("settings");
            Assert.DoesNotContain("Responsive Follow", Run("click Camera Modes"));
            Assert.Contains("Interrupt follow on zoom", Run("click Advanced Interruptions"));
            Assert.Contains("Threat follow duration", Run("click Threat Auto-Follow"));

            // Both threat triggers are on by default, so these two clicks turn them off, and with
            // neither on, the duration and cooldown controls are expected to disappear.
            Run("click Follow pawns on damage");
            string window = Run("click Follow pawns when downed");

            Assert.DoesNotContain("Threat follow duration", window);
            Assert.DoesNotContain("Use threat follow cooldown", window);
        }
    }
}
