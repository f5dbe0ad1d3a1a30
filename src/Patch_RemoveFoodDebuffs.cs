/*
 * Runs after the game works out which food thoughts a meal would give. For pawns with the devourer
 * trait eating meat or a corpse, it strips the raw-food and ate-corpse thoughts and keeps every
 * other thought.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace ZALVEVIK
{
    [HarmonyPatch(typeof(FoodUtility), "ThoughtsFromIngesting")]
    public static class Patch_RemoveFoodDebuffs
    {
        private static void Postfix(Pawn ingester, Thing foodSource, ThingDef foodDef, ref List<FoodUtility.ThoughtFromIngesting> __result)
        {
            if (ingester?.story?.traits == null) return;

            // The silent lookup makes the patch do nothing, rather than throw, when the trait def
            // is not loaded.
            TraitDef targetTrait = DefDatabase<TraitDef>.GetNamedSilentFail("ZALVEVIK_Trait_CorpseDevourer");
            if (targetTrait == null) return;

            if (!ingester.story.traits.HasTrait(targetTrait)) return;

            if (foodSource?.def?.ingestible == null) return;

            // True for any food whose type flags include meat, not only raw meat.
            bool isMeat = foodSource.def.ingestible.foodType.HasFlag(FoodTypeFlags.Meat);
            bool isCorpse = foodSource is Corpse;

            if (!isMeat && !isCorpse) return;

            __result?.RemoveAll(t => 
                t.thought == ThoughtDefOf.AteRawFood || 
                t.thought == ThoughtDefOf.AteCorpse
            );
        }
    }
}
