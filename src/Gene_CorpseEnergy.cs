/*
 * Tracks a pawn's corpse energy and growth stage. Eating feeds in through AddConsume, which raises
 * the growth hediff's severity and then adds energy. Tick drains energy over time; as energy falls
 * it adds a hunger hediff, tries a frenzy and finally kills the pawn. UpdateHediff sets stage to
 * the whole part of the growth severity, and the energy cap is 100 per stage. The ability cost
 * component, the gauge and the tail gene all read these values.
 */
using RimWorld;
using UnityEngine;
using System.Collections.Generic;
using Verse;

namespace ZALVEVIK
{
    public class Gene_CorpseEnergy : Gene
    {
        public float energy = 50f;
        public int stage = 1;

        /// <summary>
        /// Energy cap per stage; for example, stage 3 caps energy at 300.
        /// </summary>
        public static float MAX_ENERGY_RANK = 100f;
        public static HediffDef HEDIFF_LESSENERGY = DefDatabase<HediffDef>.GetNamed("ZALVEVIK_LessCorpseEnergy");
        public static HediffDef HEDIFF_CORPSEENERGY = DefDatabase<HediffDef>.GetNamed("ZALVEVIK_CorpseEnergyHediff");

        public static float POINT_CORPSE = 1f;
        public static float POINT_MEAT = 1f;
        public static float POINT_MEAL = 1f;

        public override IEnumerable<Gizmo> GetGizmos()
        {
            yield return new GeneGizmo_CorpseEnergy(this);
        }

        public void AddEnergy(float value)
        {
            energy += value;
            // The cap is checked only when energy is added, and it uses the stage at that moment.
            if(energy > MAX_ENERGY_RANK*stage)
            {
                energy = MAX_ENERGY_RANK * stage;
            }
        }  

        public override void Tick()
        {
            base.Tick();
            if (!pawn.Spawned) return;

            // Every 2500 ticks, half a point is drained per stage, so 1.5 at stage 3; higher
            // stages burn energy faster.
            if (pawn.IsHashIntervalTick(2500))
            {
                energy -= (0.5f * stage);
            }
            // Checks run every 500 ticks and escalate: at 50 or below the hunger hediff is added
            // if absent, at 10 or below a frenzy is tried, and at 0 or below the pawn is killed.
            if (pawn.IsHashIntervalTick(500) && energy <= 50f)
            {
                Hediff existing = pawn.health.hediffSet.GetFirstHediffOfDef(HEDIFF_LESSENERGY);
                if(existing == null) pawn.health.AddHediff(HEDIFF_LESSENERGY);
            }
            if (pawn.IsHashIntervalTick(500) && energy <= 10f) TryFrenzy();
            if (pawn.IsHashIntervalTick(500) && energy <= 0f) pawn.Kill(null);

        }

        private void TryFrenzy()
        {
            // Skipped while the pawn is in any mental state, so an ongoing frenzy is not restarted
            // every 500 ticks.
            if (!pawn.InMentalState)
            {
                pawn.mindState.mentalStateHandler.TryStartMentalState(DefDatabase<MentalStateDef>.GetNamed("ZALVEVIK_CannibalFrenzy"));
            }
        }

        public void AddConsume(Thing food)
        {
            // Only the first matching branch counts. A humanlike corpse gives 20 energy, human
            // meat gives 1 per unit in the stack, and a meal with a human or humanlike ingredient
            // gives 10. Growth is the point value divided by the current stage, e.g. 1/3 at stage
            // 3, so each new stage takes more eating.
            float addEnergy = 0f;
            float stageSev = 0f;

            if(food is Corpse corpse && corpse.InnerPawn?.RaceProps?.Humanlike == true)
            {
                addEnergy = 20f;
                stageSev += (POINT_CORPSE / stage);
            }
            else if (food.def?.defName == "Meat_Human")
            {
                addEnergy = 1f * food.stackCount;
                stageSev += (POINT_MEAT / stage);
            }
            else if (food.def?.ingestible != null)
            {
                CompIngredients compIng = food.TryGetComp<CompIngredients>();
                if(compIng != null && compIng.ingredients != null)
                {
                    foreach(ThingDef ingredient in compIng.ingredients)
                    {
                        if(ingredient == ThingDefOf.Meat_Human || ingredient?.race?.Humanlike == true)
                        {
                            addEnergy = 10f;
                            stageSev += (POINT_MEAL/ stage);
                            break;
                        }
                    }
                }
            }
            // Growth is applied before energy so the cap uses any new stage. For example, crossing
            // into stage 2 first lets energy rise up to 200. This also runs with zero growth when
            // nothing matched.
            UpdateHediff(stageSev, true);
            AddEnergy(addEnergy);
        }

        /// <summary>
        /// With addition false, the severity is set outright, as generation and conversion do; with
        /// true, it is added to. The hediff is created if absent, and stage becomes the whole part
        /// of the severity, e.g. 2.9 gives 2. A severity below 1 gives stage 0 and an energy cap of
        /// 0.
        /// </summary>
        public void UpdateHediff(float severity = 0f, bool addition = false)
        {
            Hediff stageHediff = pawn.health.hediffSet.GetFirstHediffOfDef(HEDIFF_CORPSEENERGY);
            if (stageHediff == null)
            {
                stageHediff = pawn.health.AddHediff(HEDIFF_CORPSEENERGY);
            }
            
            if (addition) stageHediff.Severity += severity;
            else stageHediff.Severity = severity;
            
            this.stage = (int)stageHediff.Severity;
        }
    }
}
