// Stand-in for the game (namespace RimWorld): the game's defs the mod names (DefOf), food,
// traits, xenotypes, abilities, use effects and incidents. Written from the mod's calls; no game code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using Verse;
using Verse.AI;

namespace RimWorld
{
    /// <summary>Static fields of a [DefOf] class are filled by name once the defs are loaded.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    [DefOf] public static class ThingDefOf { public static ThingDef Steel, Meat_Human; }
    [DefOf] public static class PawnKindDefOf { public static PawnKindDef WildMan; }
    [DefOf] public static class ThoughtDefOf { public static ThoughtDef AteRawFood, AteCorpse; }
    [DefOf] public static class JobDefOf { public static JobDef Ingest, AttackMelee; }
    [DefOf] public static class MessageTypeDefOf { public static MessageTypeDef RejectInput, PositiveEvent, ThreatBig; }
    [DefOf] public static class LetterDefOf { public static LetterDef NeutralEvent; }

    [Flags] public enum FoodTypeFlags { None = 0, Meat = 1, Corpse = 2, Meal = 4 }
    public class IngestibleProperties { public FoodTypeFlags foodType; }
    public class CompProperties_Ingredients : CompProperties { public CompProperties_Ingredients() { compClass = typeof(CompIngredients); } }
    public class CompIngredients : ThingComp { public List<ThingDef> ingredients = new List<ThingDef>(); }
    public class ThoughtDef : Def { }

    public static class FoodUtility
    {
        public struct ThoughtFromIngesting { public ThoughtDef thought; }

        /// <summary>Raw meat gives AteRawFood, a corpse gives AteCorpse.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ThoughtFromIngesting> ThoughtsFromIngesting(Pawn ingester, Thing foodSource, ThingDef foodDef)
        {
            // The ingester is not consulted here, so traits change nothing; in the game they can,
            // as for a cannibal.
            var thoughts = new List<ThoughtFromIngesting>();
            if (foodDef.ingestible.foodType.HasFlag(FoodTypeFlags.Meat)) thoughts.Add(new ThoughtFromIngesting { thought = ThoughtDefOf.AteRawFood });
            if (foodSource is Corpse) thoughts.Add(new ThoughtFromIngesting { thought = ThoughtDefOf.AteCorpse });
            return thoughts;
        }
    }

    public static class Toils_Ingest
    {
        /// <summary>The toil that ends eating: the food is eaten and the job ends.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Toil FinalizeIngest(Pawn ingester, TargetIndex ingestibleInd)
        {
            var toil = new Toil();
            toil.initAction = () =>
            {
                // Nutrition wanted is passed as 0 and the job ends by clearing curJob; the game's
                // toil also feeds the pawn's food need.
                ingester.CurJob.GetTarget(ingestibleInd).Thing.Ingested(ingester, 0f);
                ingester.jobs.curJob = null;
            };
            return toil;
        }
    }

    public class TraitDegreeData { public string label, description; public int degree; }
    public class TraitDef : Def { public List<TraitDegreeData> degreeDatas = new List<TraitDegreeData>(); }
    public class Trait { public TraitDef def; public int degree; }

    public class TraitSet
    {
        public List<Trait> allTraits = new List<Trait>();
        public bool HasTrait(TraitDef tDef) => allTraits.Any(t => t.def == tDef);
        public void GainTrait(Trait trait) { if (!HasTrait(trait.def)) allTraits.Add(trait); }
    }

    public class Pawn_StoryTracker { public TraitSet traits = new TraitSet(); }
    public class GeneticTraitData { public TraitDef def; public int degree; }

    public class XenotypeDef : Def
    {
        public string iconPath;
        public bool inheritable;
        public List<GeneDef> genes = new List<GeneDef>();
    }

    /// <summary>Read from &lt;XenotypeDefName&gt;chance&lt;/XenotypeDefName&gt;.</summary>
    public class XenotypeChance
    {
        public XenotypeDef xenotype;
        public float chance;

        public void LoadDataFromXmlCustom(XmlNode xmlRoot)
        {
            LoadedModManager.RegisterObjectWantsCrossRef(this, "xenotype", xmlRoot.Name);
            chance = float.Parse(xmlRoot.InnerText, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class XenotypeSet
    {
        public List<XenotypeChance> xenotypeChances = new List<XenotypeChance>();

        public XenotypeDef Pick()
        {
            float roll = Rand.Value;
            foreach (XenotypeChance option in xenotypeChances)
            {
                if (roll < option.chance) return option.xenotype;
                roll -= option.chance;
            }
            return null;
        }
    }

    public class Verb_CastAbility { }
    public class VerbProperties { public Type verbClass; public float range; }

    public class AbilityDef : Def
    {
        public string iconPath;
        public VerbProperties verbProperties;
        public List<AbilityCompProperties> comps = new List<AbilityCompProperties>();
    }

    public class AbilityCompProperties { public Type compClass; }
    public class CompProperties_AbilityEffect : AbilityCompProperties { }

    public class AbilityComp
    {
        public Ability parent;
        public AbilityCompProperties props;
        public virtual bool CanCast => true;
        public virtual bool GizmoDisabled(out string reason) { reason = null; return false; }
    }

    public class CompAbilityEffect : AbilityComp
    {
        public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest) { }
        public virtual bool CanApplyOn(LocalTargetInfo target, LocalTargetInfo dest) => true;
    }

    public class Ability
    {
        public AbilityDef def;
        public Pawn pawn;
        public List<AbilityComp> comps = new List<AbilityComp>();

        public Ability(Pawn pawn, AbilityDef def)
        {
            this.pawn = pawn;
            this.def = def;
            foreach (AbilityCompProperties props in def.comps)
            {
                var comp = (AbilityComp)Activator.CreateInstance(props.compClass, true);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }

        public bool GizmoDisabled(out string reason)
        {
            foreach (AbilityComp comp in comps) if (comp.GizmoDisabled(out reason)) return true;
            reason = null;
            return false;
        }

        public bool CanApplyOn(LocalTargetInfo target) => comps.OfType<CompAbilityEffect>().All(c => c.CanApplyOn(target, target));

        public bool Activate(LocalTargetInfo target, LocalTargetInfo dest)
        {
            // Effects apply at once here; the game's ability also runs its verb and starts a
            // cooldown.
            if (!comps.All(c => c.CanCast)) return false;
            foreach (CompAbilityEffect effect in comps.OfType<CompAbilityEffect>()) effect.Apply(target, dest);
            return true;
        }
    }

    public class Pawn_AbilityTracker
    {
        public Pawn pawn;
        public List<Ability> abilities = new List<Ability>();
        public void GainAbility(AbilityDef def) { if (!abilities.Any(a => a.def == def)) abilities.Add(new Ability(pawn, def)); }
    }

    public class CompProperties_UseEffect : CompProperties { }

    public class CompUseEffect : ThingComp
    {
        public virtual void DoEffect(Pawn usedBy) { }
        public virtual AcceptanceReport CanBeUsedBy(Pawn p) => true;
    }

    public class IncidentCategoryDef : Def { }
    public class IncidentTargetTagDef : Def { }
    public class IncidentParms { public Map target; }

    public class IncidentDef : Def
    {
        public Type workerClass;
        public IncidentCategoryDef category;
        public List<IncidentTargetTagDef> targetTags = new List<IncidentTargetTagDef>();
        public float baseChance;
        IncidentWorker worker;

        public IncidentWorker Worker
        {
            get
            {
                if (worker == null) { worker = (IncidentWorker)Activator.CreateInstance(workerClass, true); worker.def = this; }
                return worker;
            }
        }
    }

    public class IncidentWorker
    {
        public IncidentDef def;
        /// <summary>
        /// Only the worker's own check runs here; the game's CanFireNow also applies the def's
        /// general conditions.
        /// </summary>
        public bool CanFireNow(IncidentParms parms) => CanFireNowSub(parms);
        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);
        protected virtual bool CanFireNowSub(IncidentParms parms) => true;
        protected virtual bool TryExecuteWorker(IncidentParms parms) => false;

        /// <summary>
        /// Letters are printed here, not added to the game's letter stack.
        /// </summary>
        protected void SendStandardLetter(string baseLetterLabel, string baseLetterText, LetterDef baseLetterDef, IncidentParms parms, LookTargets lookTargets) =>
            Console.WriteLine($"[letter {baseLetterDef} @ {lookTargets}] {baseLetterLabel}: {baseLetterText}");
    }

    public static class RCellFinder
    {
        /// <summary>A random cell on the map's edge.</summary>
        public static bool TryFindRandomPawnEntryCell(out IntVec3 result, Map map, float roadChance)
        {
            // roadChance is ignored and any edge cell can come out; the game also requires a cell
            // pawns can stand on and reach.
            int along = Rand.Range(0, map.Size), edge = map.Size - 1;
            result = Rand.Range(0, 4) switch
            {
                0 => new IntVec3(along, 0, 0),
                1 => new IntVec3(along, 0, edge),
                2 => new IntVec3(0, 0, along),
                _ => new IntVec3(edge, 0, along),
            };
            return true;
        }
    }
}
