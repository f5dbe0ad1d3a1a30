/*
 * Settings class that binds the steel-to-metal ability effect to its component class.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class CompProperties_Ability_TransCorpseMetal : CompProperties_AbilityEffect
    {
        public CompProperties_Ability_TransCorpseMetal()
        {
            compClass = typeof(CompAbilityEffect_ZALVEVIK_TransCorpseMetal);
        }
    }
}
