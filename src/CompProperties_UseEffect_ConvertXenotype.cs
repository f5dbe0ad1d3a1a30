/*
 * Holds the settings for the conversion item, namely which xenotype it applies, and binds it to
 * the matching use-effect class.
 */
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    public class CompProperties_UseEffect_ConvertXenotype : CompProperties_UseEffect // 종족 변환 약
    {
        public XenotypeDef xenotypeDef; // 변환할 종족 데이터
        public CompProperties_UseEffect_ConvertXenotype()
        {
            compClass = typeof(CompUseEffect_ConvertXenotype);
        }
    }
}
