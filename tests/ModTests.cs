/*
 * Tests the corpse-devourer mod by loading and patching it once, then driving a fresh GameSession
 * per test with text commands through Run. Each command's console output is captured and returned
 * for string checks. State is read back through the Energy and Severity helpers. Console output
 * and Find.Selector are process-wide, so the assembly attribute runs tests one at a time and each
 * test starts from an empty selection.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;
using ZALVEVIK;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a feature of the mod, through the mod loaded and patched as the example loads it.
public class ModTests
{
    /// <summary>
    /// Initialised once for the class and shared by every test, so any def a test edits must be
    /// restored afterwards.
    /// </summary>
    static readonly GameSession Loaded = GameSession.Load(Program.FindRepoRoot());
    readonly GameSession game = new GameSession();
    readonly StringWriter output = new StringWriter();

    public ModTests()
    {
        // Reading the static field makes sure the one-time load has finished before the selector
        // below is touched.
        _ = Loaded;
        Console.SetOut(output);
        Find.Selector.SelectedObjects.Clear();
    }

    string Run(params string[] lines)
    {
        // Clearing the buffer makes Run return only what these lines printed. A direct read of
        // output later still sees everything since the last Run.
        output.GetStringBuilder().Clear();
        foreach (string line in lines) game.Run(line);
        return output.ToString();
    }

    Gene_CorpseEnergy Energy(string pawn) => game.Pawn(pawn, false).genes.GetFirstGeneOfType<Gene_CorpseEnergy>();
    /// <summary>
    /// Returns -1 when the pawn lacks the hediff, so tests assert -1 to mean "absent" rather than
    /// severity zero.
    /// </summary>
    float Severity(string pawn, string hediff) => game.Pawn(pawn, false).health.hediffSet.GetFirstHediffOfDef(HediffDef.Named(hediff))?.Severity ?? -1f;
    const string Growth = "ZALVEVIK_CorpseEnergyHediff", Tail = "ZALVEVIK_Tail_Unified";

    [Fact]
    public void StartupBindsDefsAndAppliesFourPatches()
    {
        Assert.Equal(typeof(Hediff_ExtremeRegen), HediffDef.Named("ZALVEVIK_ExtremeRegen").hediffClass);
        Assert.Equal(typeof(MentalState_CannibalFrenzy), DefDatabase<MentalStateDef>.GetNamed("ZALVEVIK_CannibalFrenzy").stateClass);
        Assert.Equal("IncidentWorker_ZALVEVIK_WildCorpseDevourer", DefDatabase<IncidentDef>.GetNamed("ZALVEVIK_WildCorpseDevourer").Worker.GetType().Name);
        Assert.Equal(new[] { typeof(Gene_CorpseEnergy), typeof(Gene_CorpseDevourTail), typeof(Gene_CorpseDevourer) },
            DefDatabase<XenotypeDef>.GetNamed("ZALVEVIK_CorpseDevourer").genes.Select(g => g.geneClass));
        // Counts postfixes across every method Harmony has patched; the total must be exactly
        // four.
        Assert.Equal(4, Harmony.GetAllPatchedMethods().Sum(m => Harmony.GetPatchInfo(m).Postfixes.Count));
    }

    [Theory]
    [InlineData(300f, 4f, 4f, 300f)]
    [InlineData(200f, 2f, 4f, 200f)]
    [InlineData(199f, 1f, 2.2f, 100f)]
    public void GenerationTierByCombatPower(float combatPower, float minGrowth, float maxGrowth, float energy)
    {
        // Combat power picks the starting tier: 300 gives growth 4 and energy 300, 200 gives
        // energy 200, and 199 drops to energy 100 with growth between 1 and 2.2.
        PawnKindDef goul = PawnKindDef.Named("ZALVEVIK_Goul");
        float before = goul.combatPower;
        goul.combatPower = combatPower;
        // The def is shared through the static load, so finally restores its combat power even if
        // spawning throws.
        try { Run("pawn g ZALVEVIK_Goul 1 1", "pawn c Colonist 2 2"); }
        finally { goul.combatPower = before; }
        float growth = Severity("g", Growth);
        Assert.InRange(growth, minGrowth, maxGrowth);
        // Stage is growth truncated, e.g. a growth of 2.5 gives stage 2.
        Assert.Equal((int)growth, Energy("g").stage);
        Assert.Equal(energy, Energy("g").energy);
        Assert.Equal(growth, Severity("g", Tail));
        // Only the goul kind receives these hediffs; an ordinary colonist spawned beside it gets
        // none.
        Assert.Empty(game.Pawn("c").health.hediffSet.hediffs);
    }

    [Fact]
    public void EatingFeedsTheGeneByFood()
    {
        Run("pawn g ZALVEVIK_Goul 1 1", "pawn v Colonist 2 2", "kill v");
        Energy("g").UpdateHediff(2f);
        Energy("g").energy = 100f;
        game.Pawn("g").jobs.TryTakeOrderedJob(JobMaker.MakeJob(JobDefOf.Ingest, game.Thing("v")));
        // Calling FinalizeIngest directly on the ordered job leaves energy at 100; the eat command
        // below is what adds energy.
        Toils_Ingest.FinalizeIngest(game.Pawn("g"), TargetIndex.A);
        Assert.Equal(100f, Energy("g").energy);
        Run("eat g v");
        // One human corpse adds 20 energy (100 to 120) and 0.5 growth (2 to 2.5).
        Assert.Equal(120f, Energy("g").energy);
        Assert.Equal(2.5f, Severity("g", Growth));
        Assert.Contains("error: nothing on the map named v", Run("eat g v"));
        // Raw human meat, a meal with a human-meat ingredient and a plain meal together add 15
        // energy and lift growth from 2.5 to 10/3.
        Run("thing meat Meat_Human 5 3 3", "eat g meat", "thing m1 MealSimple 1 3 3 Meat_Human", "eat g m1", "thing m2 MealSimple 1 3 3", "eat g m2");
        Assert.Equal(135f, Energy("g").energy);
        Assert.Equal(10f / 3f, Severity("g", Growth), 3);
        // Both meals are consumed, so no MealSimple is left on the map.
        Assert.DoesNotContain(game.map.things, t => t.def.defName == "MealSimple");
        Energy("g").energy = 299f;
        // Energy 299 ends at 300 rather than passing it.
        Run("thing m3 MealSimple 1 3 3 Human", "eat g m3");
        Assert.Equal(300f, Energy("g").energy);
    }

    [Fact]
    public void UpkeepDrainsThenHungerFrenzyAndDeath()
    {
        Run("pawn g ZALVEVIK_Goul 1 1");
        Energy("g").UpdateHediff(2f);
        Energy("g").energy = 60f;
        // At stage 2, 2500 ticks drain one energy (60 to 59), and 60 is still above the low-energy
        // threshold.
        Run("tick 2500");
        Assert.Equal(59f, Energy("g").energy);
        Assert.Equal(-1f, Severity("g", "ZALVEVIK_LessCorpseEnergy"));
        Energy("g").energy = 50f;
        // At 50 the low-energy hediff appears within 500 ticks, but no mental state starts yet.
        Run("tick 500");
        Assert.NotEqual(-1f, Severity("g", "ZALVEVIK_LessCorpseEnergy"));
        Assert.False(game.Pawn("g").InMentalState);
        Energy("g").energy = 10f;
        // At 10 the next 500-tick check starts the cannibal frenzy.
        Assert.Contains("식인 광란에 빠졌습니다", Run("tick 500"));
        Energy("g").energy = 0f;
        // At 0 the pawn dies and its corpse stays spawned on the map.
        Run("tick 500");
        Assert.True(game.Pawn("g", false).Dead);
        Assert.Contains(game.Pawn("g", false).Corpse, game.map.things);
    }

    [Fact]
    public void GaugeShowsEnergyOverCapAndHidesForManySelected()
    {
        Run("pawn g ZALVEVIK_Goul 1 1", "pawn c Colonist 2 2");
        Energy("g").UpdateHediff(2f);
        Energy("g").energy = 50f;
        string drawn = Run("select g", "gizmos g");
        Assert.Contains("\"시체 정수\"", drawn);
        // At stage 2 the cap shown is 200, so 50 energy fills a quarter of the bar.
        Assert.Contains("bar 0.25 filled", drawn);
        Assert.Contains("\"50 / 200\"", drawn);
        // With two pawns selected the gauge is hidden.
        Assert.Contains("GeneGizmo_CorpseEnergy hidden", Run("select g c", "gizmos g"));
    }

    [Fact]
    public void AbilityGateNeedsGeneAndCostPlusFive()
    {
        Run("pawn g ZALVEVIK_Goul 1 1", "pawn c Colonist 2 2");
        game.Pawn("c").abilities.GainAbility(DefDatabase<AbilityDef>.GetNamed("ZALVEVIK_RageBurst"));
        // A pawn without the energy gene is refused before any energy check.
        Assert.Contains("disabled: 시체 정수 유전자가 없습니다.", Run("cast c ZALVEVIK_RageBurst"));
        Energy("g").energy = 24.9f;
        Assert.Contains("disabled: 시체 정수 부족 (필요: 25)", Run("cast g ZALVEVIK_RageBurst"));
        Energy("g").energy = 25f;
        // The cast costs 20, and energy must exceed 20 + 5. An energy of exactly 25 is still
        // refused, while 26 casts and leaves 6.
        Assert.Contains("disabled: 시체 정수 부족 (필요: 25)", Run("cast g ZALVEVIK_RageBurst"));
        Energy("g").energy = 26f;
        Assert.Contains("cast ZALVEVIK_RageBurst at g", Run("cast g ZALVEVIK_RageBurst"));
        Assert.Equal(6f, Energy("g").energy);
    }

    [Fact]
    public void RegenHealsWorstInjuryThenScarThenHighestMissingPartAndKeepsCounter()
    {
        // Leg damage is a scar, so injury healing skips it. The left arm is cut after the left
        // hand, so the whole arm is missing.
        Run("pawn g ZALVEVIK_Goul 1 1", "cast g ZALVEVIK_ExtremeRegen", "injure g head 3", "injure g torso 12",
            "injure g right_leg 20 scar", "cut g right_foot", "cut g left_hand", "cut g left_arm");
        // Every 360 ticks one thing heals. The worst injury (torso, 12) goes before head (3).
        Assert.Contains("상처 재생: torso", Run("tick 360"));
        Assert.Contains("상처 재생: head", Run("tick 360"));
        // Here 200 + 159 ticks pass around a save/load with no heal, and one more tick reaches
        // 360. This shows the regen counter survives reloading.
        Assert.DoesNotContain("재생", Run("tick 200", "reload g", "tick 159"));
        Assert.Contains("흉터 재생: right leg", Run("tick 1"));
        // The highest missing part goes first: the left arm, then the right foot.
        Assert.Contains("부위 재생: left arm", Run("tick 360"));
        Assert.Contains("부위 재생: right foot", Run("tick 360"));
        Assert.Empty(game.Pawn("g").health.hediffSet.GetMissingPartsCommonAncestors());
    }

    [Fact]
    public void RageBurstAddsAndRestartsItsHediff()
    {
        Run("pawn g ZALVEVIK_Goul 1 1", "cast g ZALVEVIK_RageBurst");
        HediffSet set = game.Pawn("g").health.hediffSet;
        Hediff first = set.GetFirstHediffOfDef(HediffDef.Named("ZALVEVIK_RageBurst"));
        Run("cast g ZALVEVIK_RageBurst");
        // Recasting replaces the hediff with a new instance instead of stacking a second one.
        Assert.NotSame(first, Assert.Single(set.hediffs, h => h.def == first.def));
    }

    [Fact]
    public void CorpseMetalTakesFiftySteelOnItsCell()
    {
        // The 50-steel stack is a valid target; the 49-steel stack is one short.
        Run("pawn g ZALVEVIK_Goul 1 1", "thing s Steel 50 4 4", "thing few Steel 49 5 5", "cast g ZALVEVIK_TransCorpseMetal s");
        Thing metal = Assert.Single(game.map.things, t => t.def.defName == "ZALVEVIK_CorpseMetal");
        // The whole 50-steel stack becomes corpse metal on its cell, the steel despawns and energy
        // ends at 90.
        Assert.Equal((50, 4, false, 90f), (metal.stackCount, metal.Position.x, game.named["s"].Spawned, Energy("g").energy));
        Assert.Contains("cannot apply", Run("cast g ZALVEVIK_TransCorpseMetal few"));
        Assert.Contains("50 x ZALVEVIK_CorpseMetal at (4, 0, 4)", Run("things"));
        var effect = game.Pawn("g").abilities.abilities.SelectMany(a => a.comps).OfType<CompAbilityEffect_ZALVEVIK_CorpseEnergyBase>().Last();
        // Applying the effect directly to the short stack prints the shortage message.
        effect.Apply(game.named["few"], default);
        Assert.Contains("강철이 50개 이상 필요합니다.", output.ToString());
        // Applying it to a pawn does nothing: the steel, the single metal stack and the energy all
        // stay unchanged.
        effect.Apply(game.Pawn("g"), default);
        Assert.Equal((49, 1, 90f), (game.named["few"].stackCount, game.map.things.Count(t => t.def == metal.def), Energy("g").energy));
    }

    [Fact]
    public void ConversionItemSetsXenotypeOnceOnly()
    {
        string said = Run("pawn c Colonist 1 1", "thing serum ZALVEVIK_ConvertXenotypeSerum 1 2 2", "use c serum");
        Assert.Contains("시체 먹는 자(으)로 변이했습니다.", said);
        Assert.Equal("ZALVEVIK_CorpseDevourer", game.Pawn("c").genes.Xenotype.defName);
        // Conversion starts the pawn at growth 1, tail 1 and stage 1.
        Assert.Equal((1f, 1f, 1), (Severity("c", Growth), Severity("c", Tail), Energy("c").stage));
        Assert.Contains("refused: 이미 이 종족입니다.", Run("use c serum"));
        // Using a pawn as the item fails because it has no use effect.
        Assert.Contains("error: c has no use effect", Run("use c c"));
    }

    [Fact]
    public void TailMirrorsGrowthEvery500Ticks()
    {
        Run("pawn g ZALVEVIK_Goul 1 1");
        // Growth is set directly, and the tail catches up on the next 500-tick update.
        Energy("g").UpdateHediff(3.5f);
        Run("tick 500");
        Assert.Equal(3.5f, Severity("g", Tail));
    }

    [Fact]
    public void DevourerTraitDropsRawFoodAndCorpseThoughts()
    {
        Run("pawn g ZALVEVIK_Goul 1 1", "pawn c Colonist 2 2", "pawn v Colonist 3 3", "kill v", "thing meat Meat_Human 1 4 4");
        Thing meat = game.named["meat"], corpse = game.Thing("v");
        // The devourer gets no thoughts for raw human meat or a corpse. An ordinary colonist gets
        // exactly one thought for each.
        Assert.Empty(FoodUtility.ThoughtsFromIngesting(game.Pawn("g"), meat, meat.def));
        Assert.Empty(FoodUtility.ThoughtsFromIngesting(game.Pawn("g"), corpse, corpse.def));
        Assert.Equal(ThoughtDefOf.AteRawFood, Assert.Single(FoodUtility.ThoughtsFromIngesting(game.Pawn("c"), meat, meat.def)).thought);
        Assert.Equal(ThoughtDefOf.AteCorpse, Assert.Single(FoodUtility.ThoughtsFromIngesting(game.Pawn("c"), corpse, corpse.def)).thought);
    }

    [Fact]
    public void RenderNodeDrawsInsideItsBand()
    {
        Run("pawn g ZALVEVIK_Goul 1 1");
        Energy("g").UpdateHediff(1.99f);
        // Tail nodes switch at whole growth values: 1.99 still draws Tail1, while 2 hides it and
        // draws Tail2.
        Assert.Contains("Tail1: draws", Run("nodes g"));
        Energy("g").UpdateHediff(2f);
        string nodes = Run("nodes g");
        Assert.Contains("Tail1: hidden", nodes);
        Assert.Contains("Tail2: draws", nodes);
    }

    [Fact]
    public void IncidentSpawnsWildGoulAtEdgeUnlessCrowded()
    {
        Assert.Contains("굶주린 야생인", Run("incident ZALVEVIK_WildCorpseDevourer"));
        Pawn wild = (Pawn)Assert.Single(game.map.things);
        Assert.Equal(PawnKindDefOf.WildMan, wild.kindDef);
        Assert.NotNull(wild.genes.GetFirstGeneOfType<Gene_CorpseEnergy>());
        // The map is 100 cells wide, so one coordinate being 0 or 99 places the wild pawn on an
        // edge.
        Assert.Contains(0, new[] { wild.Position.x, wild.Position.z, 99 - wild.Position.x, 99 - wild.Position.z });
        // Adding 149 more colonists crowds the map until the incident refuses to fire.
        for (int i = 1; i < 150; i++) Run($"pawn p{i} Colonist {i % 100} 50");
        Assert.Contains("cannot fire now", Run("incident ZALVEVIK_WildCorpseDevourer"));
    }

    [Fact]
    public void FrenzyGoesForCorpseThenDownedThenStandingWithin40()
    {
        // Targets sit on one column at distances 10 (standing), 20 (downed), 30 (corpse) and 41
        // (far).
        Run("pawn g ZALVEVIK_Goul 50 50", "pawn far Colonist 50 91", "pawn up Colonist 50 60", "pawn down Colonist 50 70",
            "injure down torso 40", "pawn dead Colonist 50 80", "kill dead");
        Pawn g = game.Pawn("g");
        Energy("g").energy = 10f;
        // The first 500 ticks start the frenzy at energy 10, and 120 more pick a target.
        Run("tick 500", "tick 120");
        Job eating = g.CurJob;
        Assert.Equal((JobDefOf.Ingest, game.Thing("dead")), (eating.def, eating.targetA.Thing));
        Run("tick 120");
        // The corpse is chosen over closer living pawns, and the eating job is kept rather than
        // re-chosen each 120 ticks.
        Assert.Same(eating, g.CurJob);
        game.Thing("dead").Destroy();
        g.jobs.StopAll();
        Run("tick 120");
        // With no corpse left, the downed pawn is attacked with killing allowed.
        Assert.Equal((JobDefOf.AttackMelee, game.Thing("down"), true), (g.CurJob.def, g.CurJob.targetA.Thing, g.CurJob.killIncappedTarget));
        game.Pawn("down").Kill(null);
        Run("tick 2120");
        // Once that pawn dies, its new corpse is eaten next.
        Assert.Equal((JobDefOf.Ingest, game.Thing("down")), (g.CurJob.def, g.CurJob.targetA.Thing));
        game.Thing("down").Destroy();
        g.jobs.StopAll();
        Run("tick 120");
        // The standing pawn at distance 10 comes last.
        Assert.Equal(game.Thing("up"), g.CurJob.targetA.Thing);
        game.Thing("up").Destroy();
        g.jobs.StopAll();
        Run("tick 120");
        // Only the pawn 41 cells away remains, beyond the 40-cell reach, so no job is taken.
        Assert.Null(g.CurJob);
    }

    [Fact]
    public void FrenzyEndsOnlyOnHumanlikeCorpse()
    {
        Run("pawn g ZALVEVIK_Goul 1 1", "pawn v Colonist 2 2", "kill v", "thing meat Meat_Human 3 3 3");
        game.Pawn("g").mindState.mentalStateHandler.TryStartMentalState(DefDatabase<MentalStateDef>.GetNamed("ZALVEVIK_CannibalFrenzy"));
        // Eating raw meat does not end the frenzy, and neither does computing corpse thoughts
        // without eating.
        Run("eat g meat");
        FoodUtility.ThoughtsFromIngesting(game.Pawn("g"), game.Thing("v"), game.Thing("v").def);
        Assert.True(game.Pawn("g").InMentalState);
        // Eating the humanlike corpse ends the frenzy and prints its message.
        Assert.Contains("식인 충동을 해소했습니다.", Run("eat g v"));
        Assert.False(game.Pawn("g").InMentalState);
    }
}
