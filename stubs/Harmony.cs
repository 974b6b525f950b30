// Stand-in for the one member of the mod loader's Harmony build that Lib.Harmony (the real package,
// referenced here) lacks.
using System;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Applies the patches of that one class only.
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
