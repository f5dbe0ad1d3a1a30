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
        private static void Postfix(Pawn ingester)
        {
            Gene_CorpseEnergy Gene_Energy = ingester.genes?.GetFirstGeneOfType<Gene_CorpseEnergy>();
            if (Gene_Energy == null) return;

            // The job and its target are read here because the patched method's result does not
            // carry the food.
            Job curJob = ingester.CurJob;
            if (curJob == null) return;

            Thing food = curJob.GetTarget(TargetIndex.A).Thing;
            if (food == null) return;

            Gene_Energy.AddConsume(food);
        }
    }
}
