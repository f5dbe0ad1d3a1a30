/*
 * Random event that brings one hungry stranger of the devourer pawn kind to the map edge as a wild
 * man and sends a letter. It cannot fire once the map has 150 or more spawned pawns.
 */
using System;
using System.Linq;
using RimWorld;
using Verse;

namespace ZALVEVIK
{
    class IncidentWorker_ZALVEVIK_WildCorpseDevourer : IncidentWorker
    {
        protected override bool CanFireNowSub(IncidentParms parms)
        {
            if (!base.CanFireNowSub(parms))
            {
                return false;
            }
            Map map = (Map)parms.target;
            return map.mapPawns.AllPawnsSpawned.Count < 150;
        }

        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            Map target = (Map)parms.target;

            PawnKindDef kindDef = PawnKindDef.Named("ZALVEVIK_Goul");
            // The pawn is generated with the devourer kind first, so the generation patch sets its
            // stage and energy from that kind's combat power. Only then is it switched to the
            // wild-man kind.
            Pawn pawn = PawnGenerator.GeneratePawn(kindDef);
            pawn.ChangeKind(PawnKindDefOf.WildMan);

            IntVec3 spawnPosition;
            // If no entry cell is found, the event fails and the generated pawn is never spawned.
            if (!RCellFinder.TryFindRandomPawnEntryCell(out spawnPosition, target, CellFinder.EdgeRoadChance_Ignore))
            {
                return false;
            }

            GenSpawn.Spawn(pawn, spawnPosition, target);

            string letterTitle = "굶주린 야생인";
            string letterText = "굶주린 시체 먹는 자 한 명이 지역에 나타났습니다.\n\n" +
                                "그는 지금은 온순해 보이지만, 시체 정수가 고갈되면 광란에 빠져 정착지를 공격할 것입니다.";

            // The letter points at the new pawn so the player can jump to it.
            base.SendStandardLetter(
                letterTitle,
                letterText,
                LetterDefOf.NeutralEvent,
                parms,
                pawn);

            return true;
        }
    }
}
