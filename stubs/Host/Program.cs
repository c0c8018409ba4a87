/*
 * Stand-in for the game's part; not the game. It loads a mod folder as the game does (the Mod
 * subclasses with their settings, the [StaticConstructorOnStartup] classes, a Game with its
 * components, the alerts), then takes the player's clicks and keys as typed commands, one a line;
 * the README lists them.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace FollowCamHost
{
    public class GameHost
    {
        private static readonly Rect WindowRect = new(0f, 0f, 860f, 640f);
        private readonly List<Mod> mods;
        private readonly List<Alert> alerts;
        private readonly Dictionary<string, Pawn> pawns = new();
        private bool settingsOpen;

        public GameHost(string modFolder, string settingsFolder)
        {
            GenFilePaths.ConfigFolderPath = settingsFolder;
            ModContentPack content = new(modFolder);
            LoadedModManager.RunningMods.Add(content);
            List<Type> types = Directory.GetFiles(Path.Combine(modFolder, "Assemblies"), "*.dll")
                .SelectMany(path => Assembly.LoadFrom(path).GetTypes())
                .Where(type => !type.IsAbstract || type.IsSealed) // concrete classes and static classes
                .ToList();

            mods = Create<Mod>(types, content);
            foreach (Mod mod in mods)
                Console.WriteLine($"Loaded mod: {mod.SettingsCategory()}");

            foreach (Type type in types.Where(type => type.IsDefined(typeof(StaticConstructorOnStartup))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (MethodBase method in Harmony.GetAllPatchedMethods())
                Console.WriteLine($"Patched: {method.DeclaringType.Name}.{method.Name}");
            foreach (FieldInfo field in types.SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static))
                         .Where(field => field.FieldType == typeof(Texture2D)))
            {
                Texture2D icon = (Texture2D)field.GetValue(null);
                Console.WriteLine($"Icon {field.DeclaringType.Name}.{field.Name}: {(icon == null ? "missing" : "found " + icon.name)}");
            }

            Game game = new();
            game.components.AddRange(Create<GameComponent>(types, game));
            alerts = Create<Alert>(types);
        }

        private static List<T> Create<T>(List<Type> types, params object[] arguments) =>
            types.Where(type => type.IsSubclassOf(typeof(T)))
                .Select(type => (T)Activator.CreateInstance(type, arguments))
                .ToList();

        public static string FindModFolder()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "About", "About.xml")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }

        public static void Main(string[] args)
        {
            string modFolder = FindModFolder();
            GameHost host = new(modFolder, args.Length > 0 ? args[0] : Path.Combine(modFolder, "Config"));
            string line;
            while ((line = Console.ReadLine()) != null && host.Execute(line))
            {
            }
        }

        /// <summary>Runs one typed command; false when it is quit.</summary>
        public bool Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault())
                {
                    case null:
                        break;
                    case "quit":
                        return false;
                    case "settings":
                        settingsOpen = true;
                        DrawSettings();
                        break;
                    case "click":
                        Listing_Standard.PendingClick = string.Join(" ", words.Skip(1));
                        DrawSettings();
                        break;
                    case "slide":
                        Listing_Standard.PendingSlideValue = Number(words[^1]);
                        Listing_Standard.PendingSlideLabel = string.Join(" ", words[1..^1]);
                        DrawSettings();
                        break;
                    case "close":
                        CheckSettingsOpen();
                        settingsOpen = false;
                        // The game's settings dialog shows and writes one mod at a time; this host
                        // draws every loaded mod in one window and writes the settings of all of
                        // them on close.
                        mods.ForEach(mod => mod.WriteSettings());
                        Console.WriteLine("Settings closed and written.");
                        break;
                    case "pawn":
                        Faction faction = words.Length > 4 && words[4] == "other" ? new Faction() : Faction.OfPlayer;
                        pawns[words[1]] = new Pawn(words[1], Position(words), faction);
                        Console.WriteLine($"{words[1]} spawned at {pawns[words[1]].DrawPos}.");
                        break;
                    case "move":
                        FindPawn(words[1]).DrawPos = Position(words);
                        break;
                    case "destroy":
                        FindPawn(words[1]).Destroy();
                        break;
                    case "damage":
                        Pawn hurt = FindPawn(words[1]);
                        hurt.TakeDamage(Number(words[2]));
                        Console.WriteLine($"{hurt.LabelShort} has {hurt.health.hitPoints:0.#} hit points.");
                        break;
                    case "select":
                        Find.Selector.Select(FindPawn(words[1]));
                        break;
                    case "gizmos":
                        foreach (Command command in FindPawn(words[1]).GetGizmos().OfType<Command>())
                            Console.WriteLine($"Gizmo: {command.defaultLabel} - {command.defaultDesc} (icon {command.icon?.name ?? "none"})");
                        break;
                    case "press":
                        string label = string.Join(" ", words.Skip(2));
                        Command_Action pressed = FindPawn(words[1]).GetGizmos().OfType<Command_Action>()
                            .FirstOrDefault(command => command.defaultLabel == label);
                        (pressed ?? throw new ArgumentException($"no gizmo labelled '{label}'")).action();
                        break;
                    case "key":
                        Input.HeldKeys.Add(Enum.Parse<KeyCode>(words[1]));
                        break;
                    case "release":
                        Input.HeldKeys.Remove(Enum.Parse<KeyCode>(words[1]));
                        break;
                    case "scroll":
                        Input.mouseScrollDelta = new Vector2(0f, Number(words[1]));
                        break;
                    case "tick":
                        int count = words.Length > 1 ? int.Parse(words[1], CultureInfo.InvariantCulture) : 1;
                        for (int i = 0; i < count; i++)
                        {
                            Find.TickManager.DoSingleTick();
                            // Unity clears the scroll delta itself every frame; here it is cleared
                            // after each tick, so only the first tick after a scroll command sees
                            // it.
                            Input.mouseScrollDelta = default;
                        }
                        Console.WriteLine($"Tick {Find.TickManager.TicksGame}.");
                        break;
                    case "zoom":
                        Find.CameraDriver.SetRootPosAndSize(CameraField<Vector3>("rootPos"), Number(words[1]));
                        break;
                    case "camera":
                        Console.WriteLine($"Camera at {CameraField<Vector3>("rootPos")}, size {CameraField<float>("rootSize"):0.#}.");
                        break;
                    case "alerts":
                        foreach (Alert alert in alerts.Where(alert => alert.GetReport().active))
                            Console.WriteLine($"Alert: {alert.GetLabel()} - {alert.GetExplanation()}");
                        break;
                    default:
                        Console.WriteLine($"Unknown command: {words[0]}");
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException or FormatException or IndexOutOfRangeException)
            {
                Console.WriteLine($"Bad command '{line}': {e.Message}");
            }
            return true;
        }

        /// <summary>
        /// Draws the window twice, as two frames of the game: the first takes a pending click or
        /// slide unseen, the second prints the window as it then stands.
        /// </summary>
        private void DrawSettings()
        {
            CheckSettingsOpen();
            TextWriter output = Console.Out;
            // The game redraws its windows every frame, but here the window is drawn only for the
            // settings, click and slide commands.
            Console.SetOut(TextWriter.Null);
            try
            {
                mods.ForEach(mod => mod.DoSettingsWindowContents(WindowRect));
            }
            finally
            {
                Console.SetOut(output);
            }
            string missed = Listing_Standard.PendingClick ?? Listing_Standard.PendingSlideLabel;
            Listing_Standard.PendingClick = Listing_Standard.PendingSlideLabel = null;
            foreach (Mod mod in mods)
            {
                Console.WriteLine($"== {mod.SettingsCategory()} ==");
                mod.DoSettingsWindowContents(WindowRect);
            }
            if (missed != null)
                Console.WriteLine($"Nothing in the window matches '{missed}'.");
        }

        private void CheckSettingsOpen()
        {
            if (!settingsOpen)
                throw new ArgumentException("the settings window is not open");
        }

        private Pawn FindPawn(string name) =>
            pawns.TryGetValue(name, out Pawn pawn) ? pawn : throw new ArgumentException($"no pawn named '{name}'");

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static Vector3 Position(string[] words) => new(Number(words[2]), 0f, Number(words[3]));

        private static T CameraField<T>(string name) => Traverse.Create(Find.CameraDriver).Field(name).GetValue<T>();
    }
}
