/*
 * Shared base for the corpse-energy abilities, giving each one the cost component on the same
 * ability, or null if it has none.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace ZALVEVIK
{
    public class CompAbilityEffect_ZALVEVIK_CorpseEnergyBase : CompAbilityEffect
    {
        protected CompAbilityCorpseEnergyCost CostComp => parent.comps
            .OfType<CompAbilityCorpseEnergyCost>()
            .FirstOrDefault();
    }
}
