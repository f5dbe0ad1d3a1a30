/*
 * At game startup, applies every Harmony patch class in this assembly under one shared identifier.
 */
using RimWorld;
using HarmonyLib;
using Verse;
using System.Reflection.Emit;

namespace ZALVEVIK
{
    [StaticConstructorOnStartup]
    public static class HarmonyInit
    {
        static HarmonyInit()
        {
            var harmony = new Harmony("ZALVEVIK.corpsedevourer");
            harmony.PatchAll();
        }
    }
}
