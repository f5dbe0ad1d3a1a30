/*
 * Ability that spends corpse energy and then gives its caster a new rage hediff.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class CompAbilityEffect_ZALVEVIK_Gene_RageBurst : CompAbilityEffect_ZALVEVIK_CorpseEnergyBase // [강화 분노] 능력
    {
        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            Pawn pawn = parent.pawn;
            // The cost is only deducted here; whether the caster can afford it is checked
            // beforehand by the cost component.
            CostComp.ApplyCost();

            HediffDef hediff = DefDatabase<HediffDef>.GetNamed("ZALVEVIK_RageBurst");
            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(hediff);
            // Removing the old copy first means each cast restarts the effect from a new hediff.
            if (existing != null) pawn.health.RemoveHediff(existing);
            pawn.health.AddHediff(hediff);
        }
    }

    public class CompProperties_Ability_ZALVEVIK_RageBurst : CompProperties_AbilityEffect
    {
        public CompProperties_Ability_ZALVEVIK_RageBurst()
        {
            compClass = typeof(CompAbilityEffect_ZALVEVIK_Gene_RageBurst);
        }
    }
}
