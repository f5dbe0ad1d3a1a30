// Stand-in for the game (namespaces Verse.AI and Verse's search helpers): jobs,
// mental states and closest-thing search. Written from the mod's calls; no game code.
using System;
using System.Linq;
using Verse.AI;

namespace Verse
{
    public class MentalStateDef : Def { public Type stateClass = typeof(MentalState); }

    public enum ThingRequestGroup { Corpse, Pawn }

    public struct ThingRequest
    {
        public ThingRequestGroup group;
        public static ThingRequest ForGroup(ThingRequestGroup group) => new ThingRequest { group = group };
        public bool Accepts(Thing t) => group == ThingRequestGroup.Corpse ? t is Corpse : t is Pawn;
    }

    public struct TraverseParms
    {
        public Pawn pawn;
        public static TraverseParms For(Pawn pawn) => new TraverseParms { pawn = pawn };
    }

    public static class CellFinder
    {
        public const float EdgeRoadChance_Ignore = 0f;
    }

    /// <summary>
    /// peMode and traverseParams go unused here; the game uses them to test whether the pawn can
    /// reach each thing.
    /// </summary>
    public static class GenClosest
    {
        /// <summary>The nearest thing of the request within maxDistance that passes the validator (every cell is reachable).</summary>
        public static Thing ClosestThingReachable(IntVec3 root, Map map, ThingRequest thingReq, PathEndMode peMode,
            TraverseParms traverseParams, float maxDistance = 9999f, Predicate<Thing> validator = null) =>
            map.things.Where(t => thingReq.Accepts(t) && t.Position.DistanceTo(root) <= maxDistance && (validator == null || validator(t)))
                .OrderBy(t => t.Position.DistanceTo(root)).FirstOrDefault();
    }
}

namespace Verse.AI
{
    public enum TargetIndex { None, A }
    public enum PathEndMode { Touch }
    public enum JobTag { Misc }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;
        public bool killIncappedTarget;
        public int expiryInterval = -1, startTick;
        public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : default;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job { def = def, targetA = targetA };
    }

    public class Toil { public Action initAction; }

    public class Pawn_JobTracker
    {
        public Job curJob;
        public void StopAll(bool ifLayingKeepLaying = false, bool canReturnToPool = true) => curJob = null;

        public bool TryTakeOrderedJob(Job job, JobTag? tag = JobTag.Misc, bool requestQueueing = false)
        {
            curJob = job;
            job.startTick = Find.TickManager.TicksGame;
            return true;
        }
    }

    public class Pawn_MindState { public MentalStateHandler mentalStateHandler; }

    public class MentalState
    {
        public Pawn pawn;
        public MentalStateDef def;
        public virtual void MentalStateTick(int delta) { }
        public virtual void PostStart(string reason) { }

        public void RecoverFromState()
        {
            pawn.mindState.mentalStateHandler.CurState = null;
            Console.WriteLine($"{pawn.LabelShort} recovered from {def}.");
        }
    }

    public class MentalStateHandler
    {
        public Pawn pawn;
        public MentalState CurState;

        public bool TryStartMentalState(MentalStateDef stateDef, string reason = null)
        {
            if (CurState != null || pawn.Dead) return false;
            CurState = (MentalState)Activator.CreateInstance(stateDef.stateClass);
            CurState.pawn = pawn;
            CurState.def = stateDef;
            CurState.PostStart(reason);
            return true;
        }
    }
}
