// Stand-in for the game (namespace Verse): defs and their XML loader, things, pawns, health,
// genes, ticking and the UI calls the mod makes. Written from the mod's calls; no game code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public class Def
    {
        public string defName, label, description;
        public override string ToString() => defName;
    }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => LoadedModManager.defs.OfType<T>();
        public static T GetNamedSilentFail(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);
        /// <summary>
        /// A missing name throws here; the game's GetNamed logs an error and returns null.
        /// </summary>
        public static T GetNamed(string defName) =>
            GetNamedSilentFail(defName) ?? throw new InvalidOperationException($"No {typeof(T).Name} named {defName}");
    }

    /// <summary>Loads About.xml, Core.xml and Defs/*.xml by reflection, then runs the startup classes.</summary>
    public static class LoadedModManager
    {
        public static readonly List<Def> defs = new List<Def>();
        public static string modName, packageId;
        static readonly List<Assembly> assemblies = new List<Assembly> { typeof(Def).Assembly };
        static readonly List<Action> crossRefs = new List<Action>();

        public static void LoadMod(string folder, Assembly modAssembly)
        {
            assemblies.Add(modAssembly);
            var about = new XmlDocument();
            about.Load(Path.Combine(folder, "About", "About.xml"));
            modName = about.DocumentElement["name"].InnerText;
            packageId = about.DocumentElement["packageId"].InnerText;
            var nodes = new List<XmlNode>();
            var core = new XmlDocument();
            core.Load(typeof(Def).Assembly.GetManifestResourceStream("Core.xml"));
            nodes.AddRange(core.DocumentElement.ChildNodes.OfType<XmlElement>());
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                nodes.AddRange(doc.DocumentElement.ChildNodes.OfType<XmlElement>());
            }
            var named = nodes.Where(n => n.Attributes["Name"] != null).ToDictionary(n => n.Attributes["Name"].Value);
            foreach (XmlNode node in nodes.Where(n => n.Attributes["Abstract"]?.Value != "True"))
                defs.Add((Def)Read(Inherit(node, named), GetType(node.Name)));
            crossRefs.ForEach(resolve => resolve());
            crossRefs.Clear();
            // Only [DefOf] classes in this assembly are filled, and a missing def throws; the game
            // fills those of every loaded assembly, mods included, and logs an error instead.
            foreach (Type type in typeof(Def).Assembly.GetTypes().Where(t => t.IsDefined(typeof(DefOf))))
                foreach (FieldInfo field in type.GetFields())
                    field.SetValue(null, GetDef(field.FieldType, field.Name));
            foreach (Type type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        static XmlNode Inherit(XmlNode node, Dictionary<string, XmlNode> named)
        {
            string parentName = node.Attributes["ParentName"]?.Value;
            if (parentName == null) return node;
            if (!named.TryGetValue(parentName, out XmlNode parent)) throw new InvalidOperationException("No parent def named " + parentName);
            XmlNode merged = node.OwnerDocument.ImportNode(Inherit(parent, named), true);
            // A child element replaces the parent's element of the same name whole; the game
            // merges them element by element and appends list items.
            foreach (XmlNode child in node.ChildNodes.OfType<XmlElement>())
            {
                if (merged[child.Name] != null) merged.RemoveChild(merged[child.Name]);
                merged.AppendChild(child.CloneNode(true));
            }
            return merged;
        }

        public static Type GetType(string name) =>
            assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name || t.FullName == name)
            ?? throw new InvalidOperationException("No type named " + name);

        static Def GetDef(Type type, string defName) =>
            defs.FirstOrDefault(d => type.IsInstanceOfType(d) && d.defName == defName)
            ?? throw new InvalidOperationException($"No {type.Name} named {defName}");

        public static void RegisterObjectWantsCrossRef(object wanter, string fieldName, string defName)
        {
            FieldInfo field = wanter.GetType().GetField(fieldName);
            crossRefs.Add(() => field.SetValue(wanter, GetDef(field.FieldType, defName)));
        }

        static object Read(XmlNode node, Type type)
        {
            if (node.Attributes?["Class"] != null) type = GetType(node.Attributes["Class"].Value);
            if (type == typeof(string)) return node.InnerText;
            if (type == typeof(Type)) return GetType(node.InnerText);
            if (type.IsEnum) return Enum.Parse(type, node.InnerText);
            if (type.IsPrimitive) return Convert.ChangeType(node.InnerText, type, CultureInfo.InvariantCulture);
            object obj = Activator.CreateInstance(type, true);
            if (obj is IList list)
            {
                Type itemType = type.GetGenericArguments()[0];
                foreach (XmlNode li in node.ChildNodes.OfType<XmlElement>())
                {
                    if (!typeof(Def).IsAssignableFrom(itemType)) { list.Add(Read(li, itemType)); continue; }
                    int index = list.Add(null);
                    string defName = li.InnerText;
                    crossRefs.Add(() => list[index] = GetDef(itemType, defName));
                }
                return obj;
            }
            MethodInfo custom = type.GetMethod("LoadDataFromXmlCustom");
            if (custom != null) { custom.Invoke(obj, new object[] { node }); return obj; }
            foreach (XmlNode child in node.ChildNodes.OfType<XmlElement>())
            {
                FieldInfo field = type.GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? throw new InvalidOperationException($"{type.Name} has no field {child.Name}");
                if (typeof(Def).IsAssignableFrom(field.FieldType)) RegisterObjectWantsCrossRef(obj, field.Name, child.InnerText);
                else field.SetValue(obj, Read(child, field.FieldType));
            }
            return obj;
        }
    }

    public enum Intelligence { Animal, Humanlike }
    public enum DestroyMode { Vanish }
    public class Graphic_Single { }
    public class GraphicData { public string texPath; public Type graphicClass; }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public GraphicData graphicData;
        public IngestibleProperties ingestible;
        public RaceProperties race;
        public List<CompProperties> comps = new List<CompProperties>();
        public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
    }

    public class RaceProperties
    {
        public Intelligence intelligence;
        public ThingDef corpseDef;
        public bool Humanlike => intelligence == Intelligence.Humanlike;
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
        public float combatPower;
        public XenotypeSet xenotypeSet;
        public static PawnKindDef Named(string defName) => DefDatabase<PawnKindDef>.GetNamed(defName);
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(HediffWithComps);
        public float initialSeverity = 0.5f;
        public static HediffDef Named(string defName) => DefDatabase<HediffDef>.GetNamed(defName);
    }

    public class GeneDef : Def
    {
        public Type geneClass = typeof(Gene);
        public string iconPath;
        public List<AbilityDef> abilities = new List<AbilityDef>();
        public List<GeneticTraitData> forcedTraits = new List<GeneticTraitData>();
        public List<PawnRenderNodeProperties> renderNodeProperties = new List<PawnRenderNodeProperties>();
    }

    public class JobDef : Def { }

    public class CompProperties { public Type compClass = typeof(ThingComp); }
    public class ThingComp { public ThingWithComps parent; public CompProperties props; }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public float DistanceTo(IntVec3 other) => MathF.Sqrt((x - other.x) * (x - other.x) + (z - other.z) * (z - other.z));
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct LocalTargetInfo
    {
        public Thing Thing;
        public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo { Thing = t };
    }

    public class LookTargets
    {
        public List<Thing> targets = new List<Thing>();
        public static implicit operator LookTargets(Thing t) => new LookTargets { targets = { t } };
        public override string ToString() => string.Join(", ", targets.Select(t => t.LabelShort));
    }

    public struct DamageInfo { }

    public struct AcceptanceReport
    {
        public bool Accepted;
        public string Reason;
        public static implicit operator AcceptanceReport(bool accepted) => new AcceptanceReport { Accepted = accepted };
        public static implicit operator AcceptanceReport(string reason) => new AcceptanceReport { Reason = reason };
    }

    public class Map
    {
        /// <summary>
        /// Size is one side of a square map here; the game's Map.Size is an IntVec3.
        /// </summary>
        public readonly int Size;
        public readonly List<Thing> things = new List<Thing>();
        public MapPawns mapPawns;
        public Map(int size) { Size = size; mapPawns = new MapPawns { map = this }; }
    }

    public class MapPawns
    {
        public Map map;
        public List<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();
    }

    public class Thing
    {
        static int nextId;
        public ThingDef def;
        public int thingIDNumber = nextId++;
        public int stackCount = 1;
        public IntVec3 Position;
        public Map Map;
        public bool Spawned => Map != null;
        public Vector3 DrawPos => new Vector3(Position.x, 0f, Position.z);
        public virtual string LabelShort => def.label;
        public T TryGetComp<T>() where T : ThingComp => (this as ThingWithComps)?.comps.OfType<T>().FirstOrDefault();
        public bool IsHashIntervalTick(int interval) => (Find.TickManager.TicksGame + thingIDNumber) % interval == 0;

        public void DeSpawn()
        {
            Map?.things.Remove(this);
            Map = null;
        }

        public void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            // Destroy only despawns here; the game's thing also records that it is destroyed.
            DeSpawn();
        }

        /// <summary>The ingester gains the food's thoughts and the food is used up.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Ingested(Pawn ingester, float nutritionWanted)
        {
            foreach (FoodUtility.ThoughtFromIngesting t in FoodUtility.ThoughtsFromIngesting(ingester, this, def))
                Console.WriteLine($"{ingester.LabelShort} gains thought {t.thought}");
            Destroy();
        }

        public Thing SplitOff(int count)
        {
            if (count >= stackCount) { DeSpawn(); return this; }
            stackCount -= count;
            Thing piece = ThingMaker.MakeThing(def);
            piece.stackCount = count;
            return piece;
        }
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();
    }

    public class Corpse : ThingWithComps
    {
        public Pawn InnerPawn;
        public override string LabelShort => InnerPawn.LabelShort + " (corpse)";
    }

    public class Pawn : ThingWithComps
    {
        /// <summary>
        /// A plain string here; the game's pawn name is a Name object.
        /// </summary>
        public string Name;
        public PawnKindDef kindDef;
        public bool Dead;
        public Corpse Corpse;
        public Pawn_HealthTracker health;
        public Pawn_GeneTracker genes;
        public Pawn_StoryTracker story;
        public Pawn_AbilityTracker abilities;
        public Pawn_MindState mindState;
        public Pawn_JobTracker jobs;

        public override string LabelShort => Name;
        public RaceProperties RaceProps => def.race;
        public bool Downed => health.Downed;
        public Job CurJob => jobs.curJob;
        public bool InMentalState => mindState.mentalStateHandler.CurState != null;
        public MentalStateDef MentalStateDef => mindState.mentalStateHandler.CurState?.def;

        public void ChangeKind(PawnKindDef newKindDef) => kindDef = newKindDef;

        public void Tick()
        {
            if (CurJob?.expiryInterval > 0 && Find.TickManager.TicksGame - CurJob.startTick >= CurJob.expiryInterval) jobs.StopAll();
            foreach (Gene gene in genes.GenesListForReading.ToList()) if (!Dead) gene.Tick();
            foreach (Hediff hediff in health.hediffSet.hediffs.ToList()) if (!Dead) hediff.PostTick();
            if (!Dead) mindState.mentalStateHandler.CurState?.MentalStateTick(1);
        }

        public void Kill(DamageInfo? dinfo, Hediff exactCulprit = null)
        {
            if (Dead) return;
            Dead = true;
            mindState.mentalStateHandler.CurState = null;
            jobs.curJob = null;
            Console.WriteLine($"{LabelShort} died.");
            if (!Spawned) return;
            Map map = Map;
            DeSpawn();
            Corpse = (Corpse)ThingMaker.MakeThing(def.race.corpseDef);
            Corpse.InnerPawn = this;
            GenSpawn.Spawn(Corpse, Position, map);
        }
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            if (thing is ThingWithComps withComps)
                foreach (CompProperties props in def.comps)
                {
                    var comp = (ThingComp)Activator.CreateInstance(props.compClass, true);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.comps.Add(comp);
                }
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
        {
            newThing.Position = loc;
            newThing.Map = map;
            map.things.Add(newThing);
            return newThing;
        }
    }

    public struct PawnGenerationRequest
    {
        public PawnKindDef KindDef;
        public PawnGenerationRequest(PawnKindDef kind) { KindDef = kind; }
    }

    public static class PawnGenerator
    {
        public static Pawn GeneratePawn(PawnKindDef kindDef) => GeneratePawn(new PawnGenerationRequest(kindDef));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Pawn GeneratePawn(PawnGenerationRequest request)
        {
            var pawn = (Pawn)ThingMaker.MakeThing(request.KindDef.race);
            pawn.kindDef = request.KindDef;
            pawn.Name = request.KindDef.defName + "_" + pawn.thingIDNumber;
            pawn.health = new Pawn_HealthTracker { pawn = pawn };
            pawn.genes = new Pawn_GeneTracker { pawn = pawn };
            pawn.story = new Pawn_StoryTracker();
            pawn.abilities = new Pawn_AbilityTracker { pawn = pawn };
            pawn.mindState = new Pawn_MindState { mentalStateHandler = new MentalStateHandler { pawn = pawn } };
            pawn.jobs = new Pawn_JobTracker();
            XenotypeDef xenotype = request.KindDef.xenotypeSet?.Pick();
            if (xenotype != null) pawn.genes.SetXenotype(xenotype);
            return pawn;
        }
    }

    public class BodyPartRecord
    {
        public string Label;
        public int depth;
        public BodyPartRecord parent;
        public List<BodyPartRecord> parts = new List<BodyPartRecord>();

        public BodyPartRecord(string label, params BodyPartRecord[] children)
        {
            Label = label;
            foreach (BodyPartRecord child in children) { child.parent = this; child.ShiftDepth(); parts.Add(child); }
        }

        void ShiftDepth() { depth++; parts.ForEach(p => p.ShiftDepth()); }
        public IEnumerable<BodyPartRecord> AllParts => parts.SelectMany(p => p.AllParts).Prepend(this);

        /// <summary>
        /// Every pawn shares this one fixed body here; in the game the body comes from the race's
        /// BodyDef and has many more parts.
        /// </summary>
        public static readonly BodyPartRecord HumanlikeBody = new BodyPartRecord("torso",
            new BodyPartRecord("head"),
            new BodyPartRecord("left arm", new BodyPartRecord("left hand")),
            new BodyPartRecord("right arm", new BodyPartRecord("right hand")),
            new BodyPartRecord("left leg", new BodyPartRecord("left foot")),
            new BodyPartRecord("right leg", new BodyPartRecord("right foot")));
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public BodyPartRecord Part;
        public virtual float Severity { get; set; }
        public virtual void PostTick() { }
        public virtual void ExposeData() { }
    }

    public class HediffWithComps : Hediff { }
    public class Hediff_MissingPart : HediffWithComps { }

    public class Hediff_Injury : HediffWithComps
    {
        public bool permanent;
        public bool IsPermanent() => permanent;
        public override void ExposeData() => Scribe_Values.Look(ref permanent, "permanent");
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();
        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
        public bool PartIsMissing(BodyPartRecord part) =>
            part != null && (hediffs.Any(h => h is Hediff_MissingPart && h.Part == part) || PartIsMissing(part.parent));
        public IEnumerable<BodyPartRecord> GetNotMissingParts() => BodyPartRecord.HumanlikeBody.AllParts.Where(p => !PartIsMissing(p));

        public List<Hediff_MissingPart> GetMissingPartsCommonAncestors() =>
            hediffs.OfType<Hediff_MissingPart>().Where(h => !PartIsMissing(h.Part.parent)).ToList();
    }

    public class Pawn_HealthTracker
    {
        public Pawn pawn;
        public HediffSet hediffSet = new HediffSet();
        /// <summary>
        /// Downed here when injury severities sum to 40 or more; the game decides from capacities
        /// such as consciousness and moving.
        /// </summary>
        public bool Downed => hediffSet.hediffs.OfType<Hediff_Injury>().Sum(h => h.Severity) >= 40f;

        public Hediff AddHediff(HediffDef def, BodyPartRecord part = null, DamageInfo? dinfo = null)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.Severity = def.initialSeverity;
            hediff.pawn = pawn;
            hediff.Part = part;
            if (hediff is Hediff_MissingPart)
                hediffSet.hediffs.RemoveAll(h => h.Part != null && part.AllParts.Contains(h.Part));
            hediffSet.hediffs.Add(hediff);
            return hediff;
        }

        public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);

        public void RestorePart(BodyPartRecord part) =>
            hediffSet.hediffs.RemoveAll(h => h is Hediff_MissingPart && part.AllParts.Contains(h.Part));
    }

    public class Gene
    {
        public GeneDef def;
        public Pawn pawn;
        public virtual void Tick() { }
        public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }
    }

    public class Pawn_GeneTracker
    {
        public Pawn pawn;
        public XenotypeDef Xenotype;
        public List<Gene> GenesListForReading = new List<Gene>();
        public T GetFirstGeneOfType<T>() where T : Gene => GenesListForReading.OfType<T>().FirstOrDefault();

        /// <summary>
        /// All genes go in one list here; the game keeps endogenes and xenogenes apart.
        /// </summary>
        public void SetXenotype(XenotypeDef xenotype)
        {
            foreach (Gene old in GenesListForReading)
            {
                pawn.abilities.abilities.RemoveAll(a => old.def.abilities.Contains(a.def));
                pawn.story.traits.allTraits.RemoveAll(t => old.def.forcedTraits.Any(f => f.def == t.def));
            }
            GenesListForReading.Clear();
            Xenotype = xenotype;
            foreach (GeneDef geneDef in xenotype.genes)
            {
                var gene = (Gene)Activator.CreateInstance(geneDef.geneClass);
                gene.def = geneDef;
                gene.pawn = pawn;
                GenesListForReading.Add(gene);
                geneDef.abilities.ForEach(a => pawn.abilities.GainAbility(a));
                geneDef.forcedTraits.ForEach(t => pawn.story.traits.GainTrait(new Trait { def = t.def, degree = t.degree }));
            }
        }
    }

    public class TickManager
    {
        public int TicksGame;

        public void DoTick(Map map)
        {
            TicksGame++;
            // Only living spawned pawns tick here; the game ticks every thing registered for
            // ticking.
            foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned) if (!pawn.Dead) pawn.Tick();
        }
    }

    public class Selector { public List<object> SelectedObjects = new List<object>(); }

    public static class Find
    {
        public static readonly TickManager TickManager = new TickManager();
        public static readonly Selector Selector = new Selector();
    }

    public static class Rand
    {
        /// <summary>
        /// Unseeded, so runs differ; the game's Rand has a settable seed and a state stack.
        /// </summary>
        static readonly Random random = new Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Value => (float)random.NextDouble();
    }

    public class MessageTypeDef : Def { }
    public class LetterDef : Def { }

    /// <summary>
    /// Messages print to the console here instead of appearing on screen.
    /// </summary>
    public static class Messages
    {
        public static void Message(string text, MessageTypeDef type, bool historical = true) =>
            Console.WriteLine($"[message {type}] {text}");

        public static void Message(string text, LookTargets lookTargets, MessageTypeDef type, bool historical = true) =>
            Console.WriteLine($"[message {type} @ {lookTargets}] {text}");
    }

    public static class MoteMaker
    {
        public static void ThrowText(Vector3 loc, Map map, string text, float timeBeforeStartFadeout = -1f) =>
            Console.WriteLine($"[mote ({loc.x}, {loc.z})] {text}");
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        /// <summary>
        /// Saved values sit in one dictionary keyed by label; the game writes them into the save
        /// file's XML.
        /// </summary>
        public static Dictionary<string, object> values = new Dictionary<string, object>();
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving) Scribe.values[label] = value;
            else if (Scribe.mode == LoadSaveMode.LoadingVars) value = Scribe.values.TryGetValue(label, out object saved) ? (T)saved : defaultValue;
        }
    }

    public struct PawnDrawParms { public Pawn pawn; }

    public class PawnRenderNodeProperties
    {
        public Type workerClass = typeof(PawnRenderNodeWorker);
        public string texPath;
    }

    public class PawnRenderNode
    {
        public PawnRenderNodeProperties props;
        public PawnRenderNodeProperties Props => props;
        public PawnRenderNodeWorker Worker => (PawnRenderNodeWorker)Activator.CreateInstance(props.workerClass);
    }

    public class PawnRenderNodeWorker
    {
        public virtual bool CanDrawNow(PawnRenderNode node, PawnDrawParms parms) => !parms.pawn.Dead;
    }

    public enum GizmoState { Clear }
    public struct GizmoRenderParms { }

    public struct GizmoResult { public GizmoResult(GizmoState state) { } }

    public abstract class Gizmo
    {
        public float Order;
        public virtual bool Visible => true;
        public virtual float GetWidth(float maxWidth) => 75f;
        public abstract GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms);
    }

    /// <summary>Draws by printing what it would draw.</summary>
    public static class Widgets
    {
        public static void DrawWindowBackground(Rect rect) => Console.WriteLine($"[draw] window {rect}");
        public static void Label(Rect rect, string label) => Console.WriteLine($"[draw] label \"{label}\"");
        public static void FillableBar(Rect rect, float fillPercent) =>
            Console.WriteLine($"[draw] bar {fillPercent:0.00} filled, color {GUI.color}");
    }
}
