/*
 * Runs a frenzy mental state. Every 120 ticks it cancels the pawn's current job unless the pawn is
 * already eating or in melee, then orders the first target found, in this order: the nearest
 * reachable humanlike corpse to eat, a downed humanlike pawn to kill, or a standing humanlike pawn
 * to attack. Each search covers 40 cells. A Harmony postfix runs when a thing is eaten, and it
 * ends the state once the frenzied pawn eats a humanlike corpse.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace ZALVEVIK
{
    // 식인 광란 상태
    public class MentalState_CannibalFrenzy : MentalState
    {
        public override void MentalStateTick(int delta)
        {
            base.MentalStateTick(delta);

            // Check every 120 ticks
            if (this.pawn.IsHashIntervalTick(120))
            {
                TryGiveJob();
            }
        }

        private void TryGiveJob()
        {
            if (this.pawn.jobs == null || this.pawn.Map == null)
            {
                return;
            }

            // Check if current job is already meaningfully cannibalistic
            Job currentJob = this.pawn.jobs.curJob;
            // Any ingest or melee job counts here, whatever its target. Without these returns the
            // running job would be cancelled and reissued on every check.
            if (currentJob != null && currentJob.def == JobDefOf.Ingest)
            {
                return; // Already eating
            }
            if (currentJob != null && currentJob.def == JobDefOf.AttackMelee)
            {
                return; // Already attacking
            }

            // Interrupt current job
            this.pawn.jobs.StopAll(false, true);

            // 1. Try to find a human corpse
            Thing bestCorpse = FindBestCorpse();
            if (bestCorpse != null)
            {
                Job job = JobMaker.MakeJob(JobDefOf.Ingest, bestCorpse);
                this.pawn.jobs.TryTakeOrderedJob(job, JobTag.Misc, false);
                return;
            }

            // 2. Try to find a downed human pawn (kill it) — human only
            Pawn bestDowned = FindDownedPawn();
            if (bestDowned != null)
            {
                Job job = JobMaker.MakeJob(JobDefOf.AttackMelee, bestDowned);
                // This keeps the attack going after the victim is downed, so the job ends in a
                // kill rather than stopping at incapacitation.
                job.killIncappedTarget = true;
                // This lets the job expire after 2000 ticks, so a later check can choose a target
                // again, possibly a corpse.
                job.expiryInterval = 2000;
                this.pawn.jobs.TryTakeOrderedJob(job, JobTag.Misc, false);
                return;
            }

            // 3. Nothing else found -> attack any standing human pawn
            Pawn targetPawn = FindTargetPawn();
            if (targetPawn != null)
            {
                Job job = JobMaker.MakeJob(JobDefOf.AttackMelee, targetPawn);
                job.expiryInterval = 2000;
                this.pawn.jobs.TryTakeOrderedJob(job, JobTag.Misc, false);
            }
        }

        private Thing FindBestCorpse()
        {
            return GenClosest.ClosestThingReachable(
                pawn.Position,
                pawn.Map,
                ThingRequest.ForGroup(ThingRequestGroup.Corpse),
                Verse.AI.PathEndMode.Touch,
                TraverseParms.For(pawn),
                40f,
                (Thing t) => t is Corpse corpse && corpse.InnerPawn != null && corpse.InnerPawn.RaceProps.Humanlike
            );
        }

        private Pawn FindDownedPawn()
        {
            return GenClosest.ClosestThingReachable(
                pawn.Position,
                pawn.Map,
                ThingRequest.ForGroup(ThingRequestGroup.Pawn),
                Verse.AI.PathEndMode.Touch,
                TraverseParms.For(pawn),
                40f,
                (Thing t) => t is Pawn p && p.Downed && p.RaceProps.Humanlike && p != this.pawn
            ) as Pawn;
        }

        private Pawn FindTargetPawn()
        {
            return GenClosest.ClosestThingReachable(
                pawn.Position,
                pawn.Map,
                ThingRequest.ForGroup(ThingRequestGroup.Pawn),
                Verse.AI.PathEndMode.Touch,
                TraverseParms.For(pawn),
                40f,
                (Thing t) => t is Pawn p && !p.Downed && p.RaceProps.Humanlike && p != this.pawn
            ) as Pawn;
        }

        public override void PostStart(string reason)
        {
            base.PostStart(reason);
            // Notify player that the pawn has fallen into cannibal frenzy
            Messages.Message($"{this.pawn.LabelShort}이 식인 광란에 빠졌습니다!", this.pawn, MessageTypeDefOf.ThreatBig, true);
        }
    }

    // 식인충동 해소 Harmony 패치
    [HarmonyPatch(typeof(Thing), nameof(Thing.Ingested))]
    public static class Patch_CannibalFrenzy_End
    {
        /// <summary>
        /// Thing.Ingested runs only when food is really eaten; the thoughts are also computed when
        /// food is scored.
        /// </summary>
        private static void Postfix(Pawn ingester, Thing __instance)
        {
            if (ingester == null) return;

            // 식인 광란 상태가 아니거나, 고기가 인간 시체가 아니면 리턴
            if (!ingester.InMentalState || ingester.MentalStateDef.defName != "ZALVEVIK_CannibalFrenzy") return;
            // A null RaceProps counts as not humanlike, so only corpses of confirmed humanlike
            // pawns end the frenzy.
            if (!(__instance is Corpse c && c.InnerPawn != null && (c.InnerPawn.RaceProps?.Humanlike ?? false))) return;

            // 식인 광란 탈출 처리
            EndFrenzy(ingester);
        }

        private static void EndFrenzy(Pawn pawn)
        {
            // The null-conditional skips recovery if the state has already been cleared by the
            // time this runs.
            pawn.mindState.mentalStateHandler.CurState?.RecoverFromState();
            Messages.Message($"{pawn.LabelShort}이 식인 충동을 해소했습니다.", pawn, MessageTypeDefOf.PositiveEvent, true);
        }
    }
}
