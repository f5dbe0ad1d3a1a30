/*
 * Gates an ability on the caster's corpse energy and deducts the cost when a linked effect calls
 * ApplyCost. Casting needs energy above the cost plus a reserve of 5.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class CompAbilityCorpseEnergyCost : AbilityComp // 능력 사용 시 비용 처리
    {
        public CompProperties_AbilityCorpseEnergyCost Props
        {
            get
            {
                return this.props as CompProperties_AbilityCorpseEnergyCost;
            }
        }

        private Gene_CorpseEnergy EnergyGene => parent.pawn.genes?.GetFirstGeneOfType<Gene_CorpseEnergy>();

        public override bool CanCast
        {
            get
            {
                // For example, a cost of 20 needs more than 25 energy.
                return EnergyGene != null && EnergyGene.energy > Props.cost + 5;
            }
        }

        public override bool GizmoDisabled(out string reason)
        {
            if(EnergyGene == null)
            {
                reason = "시체 정수 유전자가 없습니다.";
                return true;
            }
            if(EnergyGene.energy <= Props.cost + 5)
            {
                // The required amount shown includes the reserve of 5.
                reason = $"시체 정수 부족 (필요: {Props.cost+5:0})";
                return true;
            }
            reason = null;
            return false;
        }

        public void ApplyCost()
        {
            // There is no floor here. The earlier check of more than cost plus 5 leaves energy
            // above 5 after this subtraction.
            EnergyGene.energy -= Props.cost;
        }
    }
}
