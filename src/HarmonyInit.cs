/*
 * Applies every Harmony patch in this assembly once at startup, under one Harmony id.
 */
namespace FollowCam
{
    using HarmonyLib;
    using Verse;

    [StaticConstructorOnStartup]
    public static class HarmonyInit
    {
        static HarmonyInit()
        {
            Harmony harmony = new("calledor.followcam");
            harmony.PatchAll();
        }
    }
}
