/*
 * Settings for the corpse-energy cost component: the ability's base cost, bound to the component
 * class.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class CompProperties_AbilityCorpseEnergyCost : AbilityCompProperties
    {
        public float cost; // 능력 기본 비용

        public CompProperties_AbilityCorpseEnergyCost() // 전용 채비
        {
            this.compClass = typeof(CompAbilityCorpseEnergyCost);
        }
    }
}
