/*
 * Heals one thing every 360 ticks while the hediff is on a pawn, in a fixed priority: the most
 * severe fresh injury first, then any scar, then a missing part. PostTick counts ticks and calls
 * TryRegenerate each time the count reaches the interval. The counter is saved, so a loaded game
 * keeps its place in the cycle.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace ZALVEVIK
{
    public class Hediff_ExtremeRegen : HediffWithComps
    {
        private const int IntervalTicks = 360;
        private int tickCounter = 0;

        public override void PostTick()
        {
            base.PostTick();

            tickCounter++;
            if (tickCounter >= IntervalTicks)
            {
                tickCounter = 0;
                TryRegenerate();
            }
        }

        private void TryRegenerate()
        {
            // Sorting by severity means, for example, a cut of severity 12 is healed before a
            // bruise of 3. Each interval removes only one injury and returns.
            var injuries = pawn.health.hediffSet.hediffs
                .OfType<Hediff_Injury>()
                .Where(i => !i.IsPermanent())
                .OrderByDescending(i => i.Severity);

            if (injuries.Any())
            {
                Hediff_Injury toRemove = injuries.First();
                pawn.health.RemoveHediff(toRemove);
                if (pawn.Spawned) MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, "상처 재생: " + toRemove.Part.Label, -1f);
                return;
            }

            // Scars are only reached once no fresh injury is left. Among scars there is no
            // ordering, so the first one in the list is taken.
            var scars = pawn.health.hediffSet.hediffs
                .OfType<Hediff_Injury>()
                .Where(i => i.IsPermanent());

            if (scars.Any())
            {
                Hediff_Injury toRemove = scars.First();
                pawn.health.RemoveHediff(toRemove);
                if (pawn.Spawned) MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, "흉터 재생: " + toRemove.Part.Label, -1f);
                return;
            }

            // Common ancestors give the highest missing part of each lost limb, so a lost arm
            // counts as one entry rather than arm, hand and fingers.
            var missingParts = pawn.health.hediffSet.GetMissingPartsCommonAncestors();
            
            if (missingParts.Any())
            {
                Hediff_MissingPart missingPart = missingParts
                    .OrderBy(m => m.Part.depth)
                    .First();

                pawn.health.RestorePart(missingPart.Part);
                if (pawn.Spawned) MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, "부위 재생: " + missingPart.Part.Label, -1f);
                return;
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref tickCounter, "tickCounter", 0);
        }
    }
}
