/*
 * Ability that spends corpse energy and then gives its caster a new extreme-regeneration hediff,
 * which does the healing.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class CompAbilityEffect_ZALVEVIK_Gene_ExtremeRegen : CompAbilityEffect_ZALVEVIK_CorpseEnergyBase // [극단적 재생] 능력
    {
        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            Pawn pawn = parent.pawn;
            CostComp.ApplyCost();

            HediffDef hediff = DefDatabase<HediffDef>.GetNamed("ZALVEVIK_ExtremeRegen");
            Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(hediff);
            // Removing the old copy first restarts the healing cycle from a new hediff on every
            // cast.
            if (existing != null) pawn.health.RemoveHediff(existing);
            pawn.health.AddHediff(hediff);
        }
    }

    public class CompProperties_Ability_ZALVEVIK_ExtremeRegen : CompProperties_AbilityEffect
    {
        public CompProperties_Ability_ZALVEVIK_ExtremeRegen()
        {
            compClass = typeof(CompAbilityEffect_ZALVEVIK_Gene_ExtremeRegen);
        }
    }
}
