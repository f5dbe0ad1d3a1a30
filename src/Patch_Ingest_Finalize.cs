/*
 * Runs after any pawn finishes eating and passes the eaten thing to the pawn's corpse-energy gene.
 * The food is taken from the current job's first target.
 */
using RimWorld;
using Verse;
using Verse.AI;
using HarmonyLib;

namespace ZALVEVIK
{
    [HarmonyPatch(typeof(Toils_Ingest), nameof(Toils_Ingest.FinalizeIngest))]
    public static class Patch_Ingest_Finalize
    {
        private static void Postfix(Pawn ingester, Toil __result)
        {
            Gene_CorpseEnergy gene = ingester.genes?.GetFirstGeneOfType<Gene_CorpseEnergy>();
            if (gene == null) return;

            // The patched method only builds the finishing toil, so the energy is added when that
            // toil runs. The job and its target are read then because the toil does not carry the food.
            var ingest = __result.initAction;
            __result.initAction = () =>
            {
                Thing food = ingester.CurJob?.GetTarget(TargetIndex.A).Thing;
                if (food != null) gene.AddConsume(food);
                ingest();
            };
        }
    }
}
