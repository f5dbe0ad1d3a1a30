/*
 * Gene class that adds nothing beyond the base gene's behaviour.
 */
using Verse;

namespace ZALVEVIK
{
    public class Gene_CorpseDevourer : Gene
    {

    }
}
