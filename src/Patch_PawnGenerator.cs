/*
 * Runs after any pawn is generated. It sets the starting growth stage and energy of a
 * corpse-energy gene from the pawn kind's combat power, then syncs the tail hediff.
 */
using HarmonyLib;
using System;
using Verse;

namespace ZALVEVIK
{
    [HarmonyPatch(typeof(PawnGenerator), "GeneratePawn", new[] { typeof(PawnGenerationRequest) })]
    public static class Patch_PawnGenerator
    {
        public static void Postfix(Pawn __result)
        {
            Gene_CorpseEnergy gene = __result.genes?.GetFirstGeneOfType<Gene_CorpseEnergy>();
            Gene_CorpseDevourTail tailgene = __result.genes?.GetFirstGeneOfType<Gene_CorpseDevourTail>();

            if (gene != null)
            {
                // Tiers: 300 or more gives severity 4 and 300 energy; 200 up to 300 gives a random
                // severity of 2 to 4 with 200 energy; lower gives 1 to 2.2 with 100. Stage is the
                // truncated severity, so a severity of 2.7 gives stage 2 and an energy cap of 200.
                float difficulty = __result.kindDef.combatPower;

                if (difficulty >= 300f)
                {
                    gene.UpdateHediff(4);
                    gene.energy = 300;
                }
                else if (difficulty >= 200f)
                {
                    gene.UpdateHediff(Rand.Range(2f, 4f));
                    gene.energy = 200;

                }
                else
                {
                    gene.UpdateHediff(Rand.Range(1f, 2.2f));
                    gene.energy = 100;
                }
            }
            if (tailgene != null)
            {
                // This comes after the energy gene is set up, so the tail copies the severity just
                // chosen.
                tailgene.UpdateTail();
            }
        }
    }
}
