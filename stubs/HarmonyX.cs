/*
 * HarmonyX's Harmony.PatchAll(Type) overload, which Lib.Harmony lacks: it hands the one patch class
 * on to Lib.Harmony's class processor.
 */
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
