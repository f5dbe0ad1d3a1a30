/*
 * Ability that turns 50 steel from a targeted stack into 50 of the special metal on the same cell.
 * CanApplyOn limits targets to steel stacks of at least 50, and Apply checks again before making
 * the swap.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    class CompAbilityEffect_ZALVEVIK_TransCorpseMetal : CompAbilityEffect_ZALVEVIK_CorpseEnergyBase
    {
        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            Thing steel = target.Thing;
            // Any target that is not steel is ignored without a message.
            if (steel?.def != ThingDefOf.Steel) return;

            if (steel.stackCount < 50)
            {
                Messages.Message("강철이 50개 이상 필요합니다.", MessageTypeDefOf.RejectInput);
                return;
            }
            
            CostComp.ApplyCost();
            Map map = parent.pawn.Map;
            // The position is read before splitting, because splitting off the whole stack of
            // exactly 50 takes the original thing off the map.
            IntVec3 pos = steel.Position;

            // Only 50 are taken, and the rest stays in place. For example, a stack of 75 leaves 25
            // steel alongside the 50 new metal.
            steel.SplitOff(50).Destroy(DestroyMode.Vanish);

            Thing corpseMetal = ThingMaker.MakeThing(ThingDef.Named("ZALVEVIK_CorpseMetal"));
            corpseMetal.stackCount = 50;

            GenSpawn.Spawn(corpseMetal,pos, map);
        }

        public override bool CanApplyOn(LocalTargetInfo target, LocalTargetInfo dest)
        {
            return target.Thing != null
                && target.Thing.def == ThingDefOf.Steel
                && target.Thing.stackCount >= 50;
        }
    }
}
