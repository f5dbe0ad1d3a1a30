/*
 * Render-node settings that give a severity band, minimum inclusive and maximum exclusive, for
 * drawing the node. The worker class set here performs the check.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class PawnRenderNodeProperties_CustomRange : PawnRenderNodeProperties
    {
        public float minSeverity = 0f; // 최소 심각도 (포함)
        public float maxSeverity = 999f; // 최대 심각도 (미포함)

        public PawnRenderNodeProperties_CustomRange()
        {
            this.workerClass = typeof(PawnRenderNodeWorker_HediffSeverity);
        }
    }
}
