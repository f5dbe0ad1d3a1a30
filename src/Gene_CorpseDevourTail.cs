/*
 * Keeps a tail hediff whose severity mirrors the corpse-energy growth hediff. It refreshes every
 * 500 ticks while the pawn is spawned, so the visuals follow growth.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class Gene_CorpseDevourTail : Gene
    {
        public static HediffDef ZALVEVIK_Tail_Hediff = DefDatabase<HediffDef>.GetNamed("ZALVEVIK_Tail_Unified");

        public override void Tick()
        {
            base.Tick();
            if (!pawn.Spawned) return;

            if (pawn.IsHashIntervalTick(500))
            {
                UpdateTail();
            }
        }

        public void UpdateTail()
        {
            Hediff tailHediff = pawn.health.hediffSet.GetFirstHediffOfDef(ZALVEVIK_Tail_Hediff);
            if (tailHediff == null)
            {
                tailHediff = pawn.health.AddHediff(ZALVEVIK_Tail_Hediff);
            }

            // Reads the growth hediff directly, so that hediff must already exist; the energy
            // gene, generation patch and conversion item create it first.
            tailHediff.Severity = pawn.health.hediffSet.GetFirstHediffOfDef(Gene_CorpseEnergy.HEDIFF_CORPSEENERGY).Severity;
        }
    }
}
