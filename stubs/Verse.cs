/*
 * Stand-in for the Verse-namespace game types that src/ calls; not the game. It does the work the
 * mod relies on: settings saved to and read from XML, textures found in the mod folder, game ticks,
 * the camera's root position and size, pawns with health, and the settings window drawn as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public static class Log
    {
        public static void Error(string text) => Console.WriteLine("ERROR: " + text);
    }

    public static class GenFilePaths
    {
        /// <summary>
        /// The game works this path out itself; here the host sets it before loading, so tests can
        /// point it at an empty folder.
        /// </summary>
        public static string ConfigFolderPath;
    }

    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningMods = new();
    }

    public class ModContentPack
    {
        public readonly string RootDir;

        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
        }

        public string FolderName => Path.GetFileName(RootDir.TrimEnd('/', '\\'));
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public abstract class Mod
    {
        private readonly ModContentPack content;
        private ModSettings modSettings;

        protected Mod(ModContentPack content)
        {
            this.content = content;
        }

        private string SettingsPath =>
            Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{content.FolderName}_{GetType().Name}.xml");

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                if (File.Exists(SettingsPath))
                    Scribe_Values.Load(SettingsPath, modSettings);
            }
            return (T)modSettings;
        }

        public void WriteSettings()
        {
            if (modSettings != null)
                Scribe_Values.Save(SettingsPath, modSettings);
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public static class Scribe_Values
    {
        private static XmlDocument document;
        private static bool saving;

        internal static void Save(string path, ModSettings settings)
        {
            document = new XmlDocument();
            document.AppendChild(document.CreateElement("ModSettings"));
            saving = true;
            settings.ExposeData();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document.Save(path);
        }

        internal static void Load(string path, ModSettings settings)
        {
            document = new XmlDocument();
            document.Load(path);
            saving = false;
            settings.ExposeData();
        }

        /// <summary>Writes the value under the label, or reads it back; a missing label gives defaultValue.</summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            // The game skips a value equal to defaultValue unless forceSave is set; this stub
            // writes every value it is given.
            if (saving)
            {
                document.DocumentElement.AppendChild(document.CreateElement(label)).InnerText =
                    Convert.ToString(value, CultureInfo.InvariantCulture);
                return;
            }
            XmlElement element = document.DocumentElement[label];
            value = element == null
                ? defaultValue
                : (T)Convert.ChangeType(element.InnerText, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class ContentFinder<T> where T : class
    {
        /// <summary>Finds Textures/itemPath.png in a running mod's folder.</summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            foreach (ModContentPack mod in LoadedModManager.RunningMods)
            {
                // Unlike the game, nothing is loaded or cached: each hit makes a new Texture2D
                // named by the path, and any T other than Texture2D gets null.
                if (File.Exists(Path.Combine(mod.RootDir, "Textures", itemPath + ".png")))
                    return new Texture2D { name = itemPath } as T;
            }
            if (reportFailure)
                Log.Error($"Could not load {typeof(T).Name} at '{itemPath}' in any active mod.");
            return null;
        }
    }

    public struct TaggedString
    {
        private readonly string rawText;

        public TaggedString(string rawText)
        {
            this.rawText = rawText;
        }

        public static implicit operator TaggedString(string rawText) => new(rawText);

        public override string ToString() => rawText;
    }

    public class MessageTypeDef
    {
        public string defName;
    }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef def, bool historical = true) =>
            Console.WriteLine($"Message [{def.defName}]: {text}");
    }

    public abstract class Gizmo
    {
    }

    public class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture2D icon;
    }

    public class Command_Action : Command
    {
        public Action action;
    }

    public abstract class GameComponent
    {
        public virtual void GameComponentTick()
        {
        }
    }

    public static class Current
    {
        public static Game Game;
    }

    public class Game
    {
        public readonly List<GameComponent> components = new();
        public readonly TickManager tickManager = new();
        public readonly CameraDriver cameraDriver = new();
        public readonly Selector selector = new();

        public Game()
        {
            Current.Game = this;
        }
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game.tickManager;
        public static CameraDriver CameraDriver => Current.Game.cameraDriver;
        public static Selector Selector => Current.Game.selector;
    }

    public class TickManager
    {
        public int TicksGame { get; private set; }

        public void DoSingleTick()
        {
            // Only the tick count and the game components advance; pawns and maps do not tick here
            // as they do in the game.
            TicksGame++;
            foreach (GameComponent component in Current.Game.components)
                component.GameComponentTick();
        }
    }

    public class CameraDriver
    {
        private Vector3 rootPos;
        private float rootSize = 24f;

        public void SetRootPosAndSize(Vector3 rootPos, float rootSize)
        {
            this.rootPos = rootPos;
            this.rootSize = rootSize;
        }
    }

    public class Pawn
    {
        private readonly string name;
        public readonly Pawn_HealthTracker health;

        public Pawn(string name, Vector3 position, Faction faction)
        {
            this.name = name;
            DrawPos = position;
            Faction = faction;
            health = new Pawn_HealthTracker(this);
        }

        public string LabelShort => name;
        public Vector3 DrawPos { get; set; }
        public Faction Faction { get; }
        public bool Destroyed { get; private set; }
        public bool Spawned => !Destroyed;

        public void Destroy() => Destroyed = true;

        public void TakeDamage(float amount)
        {
            // The game's pawns have no single hit-point pool; here each pawn starts at 100, loses
            // the amount as given, and then runs the downed check.
            health.hitPoints -= amount;
            health.PostApplyDamage(amount);
        }

        // Patched by the mod, so never inlined.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Gizmo> GetGizmos()
        {
            // Yields nothing, unlike the game's pawns, so every gizmo the host lists comes from
            // patches.
            yield break;
        }
    }

    public static class ThingUtility
    {
        public static bool DestroyedOrNull(this Pawn pawn) => pawn == null || pawn.Destroyed;
    }

    public class Pawn_HealthTracker
    {
        /// <summary>Hit points at or below which a pawn is downed.</summary>
        public const float DownedHitPoints = 30f;

        private readonly Pawn pawn;
        public float hitPoints = 100f;

        public Pawn_HealthTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool Downed { get; private set; }

        // PostApplyDamage and MakeDowned are patched by the mod, so never inlined.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PostApplyDamage(float totalDamageDealt)
        {
            // The game downs a pawn by its capacities; here hit points at 30 or below do it, only
            // once, so 70 damage from 100 downs at once.
            if (!Downed && hitPoints <= DownedHitPoints)
                MakeDowned();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MakeDowned()
        {
            Downed = true;
            Console.WriteLine($"{pawn.LabelShort} is downed.");
        }
    }

    /// <summary>
    /// Draws the settings window as text, a control a line. Before a draw the host may set
    /// PendingClick (a button or checkbox whose label ends with it) or PendingSlideLabel and
    /// PendingSlideValue (the slider under the label that starts with it); the first matching control
    /// takes it and clears it.
    /// </summary>
    public class Listing_Standard
    {
        public static string PendingClick;
        public static string PendingSlideLabel;
        public static float PendingSlideValue;
        private string lastLabel = "";

        public void Begin(Rect rect)
        {
        }

        public void End()
        {
        }

        public void Gap(float gapHeight = 12f)
        {
        }

        public void GapLine(float gapHeight = 12f) => Console.WriteLine("----------------");

        public void Label(string label)
        {
            lastLabel = label;
            Console.WriteLine(label);
        }

        public bool ButtonText(string label)
        {
            Console.WriteLine($"[ {label} ]");
            return TakeClick(label);
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (TakeClick(label))
                checkOn = !checkOn;
            Console.WriteLine($"[{(checkOn ? "x" : " ")}] {label}");
        }

        public float Slider(float value, float min, float max)
        {
            if (PendingSlideLabel != null && lastLabel.StartsWith(PendingSlideLabel))
            {
                value = Math.Max(min, Math.Min(max, PendingSlideValue));
                PendingSlideLabel = null;
            }
            Console.WriteLine($"    <slider {value:F1} of {min:0.#} to {max:0.#}>");
            return value;
        }

        private static bool TakeClick(string label)
        {
            if (PendingClick == null || !label.EndsWith(PendingClick))
                return false;
            PendingClick = null;
            return true;
        }
    }
}
