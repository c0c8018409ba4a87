/*
 * Stand-in for the Unity engine types that src/ calls; not Unity. The host sets Input's held keys
 * and scroll delta from typed commands.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Abs(float f) => Math.Abs(f);
    }

    public class Texture2D
    {
        public string name;
    }

    public enum KeyCode { A, D, S, W, UpArrow, DownArrow, RightArrow, LeftArrow }

    public static class Input
    {
        public static readonly HashSet<KeyCode> HeldKeys = new();
        /// <summary>
        /// Unity's mouseScrollDelta is a read-only property that the engine updates each frame;
        /// here it is a field that the host sets and clears.
        /// </summary>
        public static Vector2 mouseScrollDelta;

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    }
}
