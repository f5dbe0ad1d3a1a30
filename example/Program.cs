// The game's part: loads the mod as the game would, then drives the stand-in game from typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

/// <summary>
/// A console session over one map. The pawn and thing commands spawn things under a name, other
/// commands find them again by that name and drive the stub game, and Status prints a pawn. The
/// static Load loads the defs that every command looks up, so it must run first.
/// </summary>
public class GameSession
{
    /// <summary>
    /// The 100 is the side of the square map; the edge cell finder in the stubs picks cells from 0
    /// to 99.
    /// </summary>
    public readonly Map map = new Map(100);
    /// <summary>
    /// Reusing a name replaces the entry but leaves the older thing on the map, where its label can
    /// still find it.
    /// </summary>
    public readonly Dictionary<string, Thing> named = new Dictionary<string, Thing>();

    /// <summary>
    /// Reads the folder's About.xml and Defs and runs the mod's startup classes, then prints each
    /// method Harmony reports as patched with its postfix count; prefixes are not counted.
    /// </summary>
    public static GameSession Load(string modFolder)
    {
        LoadedModManager.LoadMod(modFolder, typeof(ZALVEVIK.HarmonyInit).Assembly);
        Console.WriteLine($"Loaded {LoadedModManager.modName} ({LoadedModManager.packageId}): {LoadedModManager.defs.Count} defs");
        foreach (var method in HarmonyLib.Harmony.GetAllPatchedMethods())
            Console.WriteLine($"patched {method.DeclaringType.Name}.{method.Name}: {HarmonyLib.Harmony.GetPatchInfo(method).Postfixes.Count} postfix(es)");
        return new GameSession();
    }

    public Thing Thing(string name)
    {
        // named is searched before labels. A dead pawn becomes its corpse, so after "kill bob" the
        // name bob finds the corpse. Anything not spawned throws, including eaten food still kept
        // in named.
        Thing thing = named.TryGetValue(name, out Thing t) ? t : map.things.FirstOrDefault(x => x.LabelShort == name);
        if (thing is Pawn p && p.Dead) thing = p.Corpse;
        return thing?.Spawned == true ? thing : throw new ArgumentException("nothing on the map named " + name);
    }

    public Pawn Pawn(string name, bool alive = true)
    {
        // A pawn kept in named is returned even when despawned, so status can report a dead pawn
        // when alive is false; other names must be a spawned pawn.
        Pawn pawn = named.TryGetValue(name, out Thing t) && t is Pawn p ? p : Thing(name) as Pawn ?? throw new ArgumentException("no pawn named " + name);
        return alive && pawn.Dead ? throw new ArgumentException(name + " is dead") : pawn;
    }
    static IntVec3 Cell(string x, string z) => new IntVec3(int.Parse(x), 0, int.Parse(z));
    /// <summary>
    /// Underscores stand for spaces: left_arm finds "left arm". After the left arm is cut,
    /// left_hand is not found either, since a part under a missing part counts as missing.
    /// </summary>
    static BodyPartRecord Part(Pawn p, string label) =>
        p.health.hediffSet.GetNotMissingParts().FirstOrDefault(b => b.Label == label.Replace('_', ' ')) ?? throw new ArgumentException("no body part " + label);

    /// <summary>
    /// An exception, including a missing word or an unknown def, is printed as an error, so the
    /// input loop keeps going.
    /// </summary>
    public void Run(string line)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        try { Do(a); }
        catch (Exception e) { Console.WriteLine("error: " + e.Message); }
    }

    void Do(string[] a)
    {
        switch (a[0])
        {
            case "pawn": // pawn <name> <kind> <x> <z>
                Pawn pawn = PawnGenerator.GeneratePawn(DefDatabase<PawnKindDef>.GetNamed(a[2]));
                pawn.Name = a[1];
                // The given name overwrites the generated one, so it is both the pawn's label and
                // its key in named.
                named[a[1]] = GenSpawn.Spawn(pawn, Cell(a[3], a[4]), map);
                Status(pawn);
                break;
            case "thing": // thing <name> <def> <count> <x> <z> [ingredient ...]
                Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(a[2]));
                thing.stackCount = int.Parse(a[3]);
                // Ingredient defs start at the seventh word; a def without CompIngredients throws
                // only when some are given, before anything is spawned.
                foreach (string ingredient in a.Skip(6)) (thing.TryGetComp<CompIngredients>() ?? throw new ArgumentException(a[2] + " takes no ingredients")).ingredients.Add(DefDatabase<ThingDef>.GetNamed(ingredient));
                named[a[1]] = GenSpawn.Spawn(thing, Cell(a[4], a[5]), map);
                Console.WriteLine($"{a[1]}: {thing.stackCount} x {thing.def.defName} at {thing.Position}");
                break;
            case "kill":
                Pawn(a[1]).Kill(null);
                break;
            case "eat": // eat <pawn> <food>
                Pawn eater = Pawn(a[1]);
                Thing food = Thing(a[2]);
                // The job must be taken first, because the finalize toil reads the food from the
                // pawn's current job target A; running its init action at once skips the ticks of
                // eating.
                eater.jobs.TryTakeOrderedJob(JobMaker.MakeJob(JobDefOf.Ingest, food));
                Toils_Ingest.FinalizeIngest(eater, TargetIndex.A).initAction();
                Console.WriteLine($"{eater.LabelShort} ate {food.LabelShort}");
                break;
            case "tick":
                // Zero or a negative count runs no tick but still prints the current one.
                for (int i = int.Parse(a[1]); i > 0; i--) Find.TickManager.DoTick(map);
                Console.WriteLine("tick " + Find.TickManager.TicksGame);
                break;
            case "cast": // cast <pawn> <ability> [target]
                Pawn caster = Pawn(a[1]);
                Ability ability = caster.abilities.abilities.FirstOrDefault(x => x.def.defName == a[2]) ?? throw new ArgumentException($"{caster.LabelShort} has no ability {a[2]}");
                Thing target = a.Length > 3 ? Thing(a[3]) : caster;
                // Checks run in order: a comp disabling the gizmo, then every effect comp
                // accepting the target, then Activate, which fails if any comp cannot cast.
                if (ability.GizmoDisabled(out string reason)) Console.WriteLine("disabled: " + reason);
                else if (!ability.CanApplyOn(target)) Console.WriteLine($"cannot apply to {target.LabelShort}");
                else Console.WriteLine(ability.Activate(target, target) ? $"cast {a[2]} at {target.LabelShort}" : $"cannot cast {a[2]}");
                break;
            case "use": // use <pawn> <item>
                Pawn user = Pawn(a[1]);
                var effects = ((ThingWithComps)Thing(a[2])).comps.OfType<CompUseEffect>().ToList();
                if (effects.Count == 0) throw new ArgumentException(a[2] + " has no use effect");
                // The first report not accepted is kept; only if it has a reason is that printed
                // and nothing run, otherwise every use-effect comp's DoEffect runs in order.
                AcceptanceReport refusal = effects.Select(c => c.CanBeUsedBy(user)).FirstOrDefault(r => !r.Accepted);
                if (refusal.Reason != null) Console.WriteLine("refused: " + refusal.Reason);
                else effects.ForEach(c => c.DoEffect(user));
                break;
            case "injure": // injure <pawn> <part> <severity> [scar]
                Pawn hurt = Pawn(a[1]);
                // The cast assumes the Cut def's class is Hediff_Injury; the third word replaces
                // the initial severity. Injuries summing to 40 or more down the pawn.
                var injury = (Hediff_Injury)hurt.health.AddHediff(DefDatabase<HediffDef>.GetNamed("Cut"), Part(hurt, a[2]));
                injury.Severity = float.Parse(a[3]);
                injury.permanent = a.Length > 4 && a[4] == "scar";
                break;
            case "cut": // cut <pawn> <part>
                Pawn cut = Pawn(a[1]);
                // When this def's class is Hediff_MissingPart, hediffs on that part and the parts
                // under it are dropped, so cutting left_arm removes a cut on the left hand.
                cut.health.AddHediff(DefDatabase<HediffDef>.GetNamed("MissingBodyPart"), Part(cut, a[2]));
                break;
            case "incident":
                IncidentWorker worker = DefDatabase<IncidentDef>.GetNamed(a[1]).Worker;
                var parms = new IncidentParms { target = map };
                Console.WriteLine(!worker.CanFireNow(parms) ? "cannot fire now" : worker.TryExecute(parms) ? "incident fired" : "incident failed");
                break;
            case "select":
                Find.Selector.SelectedObjects.Clear();
                // An unknown name throws after the clear, so the earlier selection is not kept.
                Find.Selector.SelectedObjects.AddRange(a.Skip(1).Select(Thing));
                break;
            case "gizmos":
                // Visible gizmos are drawn at the origin with a maximum width of 200; hidden ones
                // are only named by type.
                foreach (Gizmo gizmo in Pawn(a[1]).genes.GenesListForReading.SelectMany(g => g.GetGizmos()))
                    if (gizmo.Visible) gizmo.GizmoOnGUI(new UnityEngine.Vector2(0f, 0f), 200f, new GizmoRenderParms());
                    else Console.WriteLine($"{gizmo.GetType().Name} hidden");
                break;
            case "nodes":
                Pawn drawn = Pawn(a[1]);
                foreach (var props in drawn.genes.GenesListForReading.SelectMany(g => g.def.renderNodeProperties))
                {
                    var node = new PawnRenderNode { props = props };
                    Console.WriteLine($"{props.texPath}: {(node.Worker.CanDrawNow(node, new PawnDrawParms { pawn = drawn }) ? "draws" : "hidden")}");
                }
                break;
            case "reload": // saves each hediff of the pawn and loads it back into a new instance
                Pawn saved = Pawn(a[1]);
                for (int i = 0; i < saved.health.hediffSet.hediffs.Count; i++)
                {
                    Hediff old = saved.health.hediffSet.hediffs[i];
                    // Clearing per hediff keeps one hediff's labels from being read into the next.
                    // Def, pawn, part and severity are copied by hand because only what ExposeData
                    // writes passes through Scribe; the new instance takes the old index.
                    Scribe.values.Clear();
                    Scribe.mode = LoadSaveMode.Saving;
                    old.ExposeData();
                    var loaded = (Hediff)Activator.CreateInstance(old.GetType());
                    (loaded.def, loaded.pawn, loaded.Part, loaded.Severity) = (old.def, old.pawn, old.Part, old.Severity);
                    Scribe.mode = LoadSaveMode.LoadingVars;
                    loaded.ExposeData();
                    Scribe.mode = LoadSaveMode.Inactive;
                    saved.health.hediffSet.hediffs[i] = loaded;
                }
                Console.WriteLine($"{saved.LabelShort} saved and loaded");
                break;
            case "things":
                foreach (Thing t in map.things) Console.WriteLine($"{t.LabelShort}: {t.stackCount} x {t.def.defName} at {t.Position}");
                break;
            case "status":
                Status(Pawn(a[1], false));
                break;
            default:
                Console.WriteLine("error: unknown command " + a[0]);
                break;
        }
    }

    /// <summary>
    /// Energy and stage appear only for a pawn with a Gene_CorpseEnergy, and permanent injuries are
    /// marked scar.
    /// </summary>
    static void Status(Pawn p)
    {
        var energy = p.genes.GetFirstGeneOfType<ZALVEVIK.Gene_CorpseEnergy>();
        Console.WriteLine($"{p.LabelShort} ({p.kindDef}) {(p.Dead ? "dead" : p.Downed ? "downed" : "alive")} at {p.Position}, xenotype {p.genes.Xenotype?.defName ?? "none"}, " +
            $"genes [{string.Join(", ", p.genes.GenesListForReading.Select(g => g.def))}]{(energy != null ? $", energy {energy.energy:0.##}, stage {energy.stage}" : "")}\n" +
            $"  hediffs [{string.Join(", ", p.health.hediffSet.hediffs.Select(h => $"{h.def} {h.Severity:0.##} {h.Part?.Label}{(h is Hediff_Injury i && i.IsPermanent() ? " scar" : "")}"))}]" +
            $", traits [{string.Join(", ", p.story.traits.allTraits.Select(t => t.def))}], mental state {p.MentalStateDef?.defName ?? "none"}, job {p.CurJob?.def.defName ?? "none"} {p.CurJob?.targetA.Thing?.LabelShort}");
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : FindRepoRoot();
        GameSession session = GameSession.Load(folder);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Each command is echoed after "> " so that piped input shows which command caused
            // which output.
            Console.WriteLine("> " + line);
            session.Run(line);
        }
    }

    /// <summary>The folder holding About/About.xml, searched upward from here.</summary>
    public static string FindRepoRoot()
    {
        // At the root GetDirectoryName gives null, and the current directory is used instead.
        string dir = AppContext.BaseDirectory;
        while (dir != null && !File.Exists(Path.Combine(dir, "About", "About.xml"))) dir = Path.GetDirectoryName(dir);
        return dir ?? Directory.GetCurrentDirectory();
    }
}
