/*
 * Loads the two gizmo icons from game content once at startup, so drawing the gizmos reuses them
 * instead of looking them up each time.
 */
namespace FollowCam
{
    using UnityEngine;
    using Verse;

    /// <summary>
    /// Texture cache for Follow Cam UI icons
    /// </summary>
    [StaticConstructorOnStartup]
    public static class FollowCamTex
    {
        public static readonly Texture2D FollowIcon =
            ContentFinder<Texture2D>.Get("UI/follow");

        public static readonly Texture2D StopFollowIcon =
            ContentFinder<Texture2D>.Get("UI/nt");
    }
}
