/*
 * Draws a render node only while the pawn's corpse-energy growth hediff has a severity inside the
 * node's configured band, which lets the body's look change with growth.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class PawnRenderNodeWorker_HediffSeverity : PawnRenderNodeWorker
    {
        // 드로잉 가능 여부를 체크하는 함수
        public override bool CanDrawNow(PawnRenderNode node, PawnDrawParms parms)
        {
            if (!base.CanDrawNow(node, parms)) return false; // 기본 조건 (기절, 사망 등)

            // 1. 폰의 시체 정수 히디프 찾기
            Hediff growthHediff = parms.pawn.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("ZALVEVIK_CorpseEnergyHediff"));
            if (growthHediff != null)
            {
                // 2. 노드 설정(XML)에서 설정한 검사 조건
                var props = node.Props as PawnRenderNodeProperties_CustomRange;

                if (props != null)
                {
                    // Bands join without overlapping. For example, with nodes of 1–2 and 2–3,
                    // severity 1.9 shows only the first and 2.0 shows only the second.
                    return growthHediff.Severity >= props.minSeverity && growthHediff.Severity < props.maxSeverity;
                }
            }
            // No growth hediff, or a node without range settings, hides the node.
            return false;
        }
    }
}
