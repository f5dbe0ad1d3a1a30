/*
 * Turns the pawn using the item into the xenotype set in its properties, then resets the
 * corpse-energy growth hediff to severity 1 and refreshes the tail hediff to match. A pawn that
 * already has that xenotype is refused the item.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class CompUseEffect_ConvertXenotype : CompUseEffect // 종족 변환 약
    {
        public override void DoEffect(Pawn usedBy)
        {
            base.DoEffect(usedBy);

            XenotypeDef targetXeno = ((CompProperties_UseEffect_ConvertXenotype)props).xenotypeDef;

            if (targetXeno != null && usedBy.genes != null)
            {
                usedBy.genes.SetXenotype(targetXeno);
                // This must run before the tail update, because the tail copies the growth
                // hediff's severity and reads that hediff without checking for it.
                usedBy.genes.GetFirstGeneOfType<Gene_CorpseEnergy>()?.UpdateHediff(1f);
                usedBy.genes.GetFirstGeneOfType<Gene_CorpseDevourTail>()?.UpdateTail();

                Messages.Message(usedBy.LabelShort + "의 육신이 뒤틀리며 " + targetXeno.label + "(으)로 변이했습니다.",
                                 usedBy, MessageTypeDefOf.PositiveEvent);
            }
        }

        public override AcceptanceReport CanBeUsedBy(Pawn p)
        {
            XenotypeDef targetXeno = ((CompProperties_UseEffect_ConvertXenotype)props).xenotypeDef;
            // Compares the pawn's current xenotype by reference with the configured one, so only
            // an exact match blocks use.
            if (p.genes?.Xenotype == targetXeno)
            {
                return "이미 이 종족입니다.";
            }
            return true;
        }
    }
}
