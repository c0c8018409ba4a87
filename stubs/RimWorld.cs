/*
 * Stand-in for the RimWorld-namespace game types that src/ calls; not the game.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public abstract class Alert
    {
        public virtual string GetLabel() => "";
        public virtual TaggedString GetExplanation() => "";
        public abstract AlertReport GetReport();
    }

    public struct AlertReport
    {
        public bool active;

        public static implicit operator AlertReport(bool active) => new() { active = active };
    }

    public class Selector
    {
        public readonly List<object> SelectedObjects = new();

        // A plain click: the new selection replaces the old one. Patched by the mod, so never inlined.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Select(object obj, bool playSound = true, bool forceDesignatorDeselect = true)
        {
            SelectedObjects.Clear();
            SelectedObjects.Add(obj);
        }
    }

    public static class MessageTypeDefOf
    {
        public static readonly MessageTypeDef SilentInput = new() { defName = "SilentInput" };
        public static readonly MessageTypeDef RejectInput = new() { defName = "RejectInput" };
    }

    public class Faction
    {
        public static Faction OfPlayer { get; } = new();
    }
}
