/*
 * Tracks progress through the mob waves of a PvE wave-mode battle. A wave is launched either when
 * the next round number matches its round (preNewRound) or on request for the next wave number
 * (tryGenNextWave). Both paths go through _generateWave, which advances currentWaveNum, shows an
 * arena message and asks BattleLogic to add the wave. synchro aligns the local wave number with a
 * world snapshot by creating or removing the units of the waves in between. The wave list must be
 * non-empty, and its last entry is taken as the final wave.
 */
using System.Collections.Generic;
using Battle1;
using Common.Logger;
using SharedTypes;
using Units;

namespace BattleLogic1
{
    public class WaveModeData
    {
        private static readonly Logger _log = Logger.get(typeof (WaveModeData));

        private WaveModeData()
        {
            waveModeInfo = null;
            currentWaveNum = 0;
        }

        // ------------------------------
        public WaveModeInfo waveModeInfo
        {
            get; private set;
        }

        // ------------------------------
        public int currentWaveNum
        {
            get; private set;
        }

        /// <summary>
        /// tryGenNextWave clears this flag at its start, even in PvP where no wave is made; nothing
        /// here sets it to true.
        /// </summary>
        public bool needCreateWave
        {
            get; set;
        }

        // ------------------------------
        public static WaveModeData createData(WaveModeInfo info)
        {
            // A null info yields no data object rather than an empty one.
            if (null == info)
            {
                return null;
            }

            return new WaveModeData()
            {
                waveModeInfo = info
            };
        }

        // ------------------------------
        public bool isRemainWave()
        {
            // The last list entry's waveNum is taken as the final wave; an empty list throws here.
            int maxWave = waveModeInfo.waveList[waveModeInfo.waveList.Count - 1].waveNum;
            return currentWaveNum < maxWave;
        }

        // ------------------------------
        public void preNewRound(BattleLogic bl)
        {
            if (bl.isPve)
            {
                int nextRoundNum = bl.roundSystem.number + 1;
                // ЕСЛИ у волны номер раунда равен следующему номеру раунда
                // ТО эта волна проигрывается сразу в начале раунда
                WaveData wd = waveModeInfo.waveList.Find((w) => w.roundNum == nextRoundNum);
                // The wave is launched only when it has not been reached yet and a mob owner
                // exists, and the first mob owner receives it.
                if (null != wd && bl.armyOwnerContainer.mobs.Count > 0 && currentWaveNum < wd.waveNum)
                {
                    _generateWave(wd, bl, bl.armyOwnerContainer.mobs[0]);
                }
            }
            else
            {
                _log.Error("WaveModeData.preNewRound(): the call is denied for PvP mode");
            }
        }

        // ------------------------------
        public void tryGenNextWave(BattleLogic bl)
        {
            needCreateWave = false;

            if (bl.isPve)
            {
                int nextWaveNum = currentWaveNum + 1;
                // ЕСЛИ следующая волна не запущена
                WaveData wd = waveModeInfo.waveList.Find((w) => w.waveNum == nextWaveNum);
                // Unlike preNewRound, the round number is ignored here: the next wave only has to
                // exist and a mob owner has to be present.
                if (null != wd && bl.armyOwnerContainer.mobs.Count > 0)
                {
                    _generateWave(wd, bl, bl.armyOwnerContainer.mobs[0]);
                }
            }
            else
            {
                _log.Error("WaveModeData.tryGenNextWave(): the call is denied for PvP mode");
            }
        }

        // ------------------------------
        private void _generateWave(WaveData wd, BattleLogic bl, ArmyOwnerMob mob)
        {
            // currentWaveNum is updated before the final-wave check, so launching the last wave
            // shows the last-wave message.
            currentWaveNum = wd.waveNum;

            string infoElemId = string.Empty;
            int maxWave = waveModeInfo.waveList[waveModeInfo.waveList.Count - 1].waveNum;
            if (maxWave == currentWaveNum)
            {
                infoElemId = "ArenaWaveLast";
            }
            else
            {
                infoElemId = "ArenaWaveNew";
            }

            bl.arena.arenaForm.PushInfoText(infoElemId);

            bl.addMobWave(wd, mob, waveModeInfo.armyTemplateId);
        }

        // ------------------------------
        public void synchro(BattleClientProtocol.WorldSnapshot worldSnapshot, BattleLogic bl)
        {
            // Example: local 3 and snapshot 1 remove the units of wave 3 and then wave 2; local 1
            // and snapshot 3 create waves 2 and then 3.
            if (currentWaveNum > worldSnapshot.currWaveNum)
            {
                int waveNum;
                while (currentWaveNum != worldSnapshot.currWaveNum)
                {
                    // Post-decrement: the wave removed is the current one, before the counter
                    // moves down.
                    waveNum = currentWaveNum--;
                    _removeUnitsFromWave(waveNum, bl);
                }

            }
            else if (currentWaveNum < worldSnapshot.currWaveNum)
            {
                int waveNum;
                while (currentWaveNum != worldSnapshot.currWaveNum)
                {
                    // Pre-increment: the wave created is the one after the current one.
                    waveNum = ++currentWaveNum;
                    _createUnitsFromWave(waveNum, bl);
                }
            }

            currentWaveNum = worldSnapshot.currWaveNum;
        }

        // ------------------------------
        private void _removeUnitsFromWave(int waveNum, BattleLogic bl)
        {
            WaveData wd = waveModeInfo.waveList.Find((d) => (waveNum == d.waveNum));
            if (null != wd)
            {
                // Only stacks still in the container are handled. Each is taken off the arena,
                // removed from the container, and its game object is destroyed.
                wd.army.ForEach((d) =>
                {
                    UnitStackBase us = bl.stackContainer.getStackById(d.stackId);
                    if (null != us)
                    {
                        bl.arena.units.removeUnitStackById(d.stackId);
                        bl.stackContainer.removeStack(us);
                        UnityEngine.Object.Destroy(us.unitModel.gameObj);

                        if (us.isMob)
                        {
                            // remove from mob army
                            List<StackDescription> list = us.armyOwnerMob.army;
                            // The mob's army entry is matched by creature id and starting count,
                            // and only the first match is removed.
                            StackDescription sd = list.Find((d1) => ((d1.creature_id == us.unitBase.creatureId) &&
                                                                     (d1.count == us.startCount)));
                            if (null == sd)
                            {
                                _log.Error("WaveModeData._removeUnitsFromWave(): can't find in mob army - stack description.");
                            }
                            else
                            {
                                list.Remove(sd);
                            }
                        }
                        else
                        {
                            // A non-mob stack has already been removed above; only the army
                            // bookkeeping is skipped.
                            _log.Error("WaveModeData._removeUnitsFromWave(): excess unit should be 'mob - stack'");
                        }
                       
                    }
                });
            }
        }

        // ------------------------------
        private void _createUnitsFromWave(int waveNum, BattleLogic bl)
        {
            WaveData wd = waveModeInfo.waveList.Find((d) => (waveNum == d.waveNum));
            if (null != wd && bl.armyOwnerContainer.mobs.Count > 0)
            {
                ArmyOwnerMob mob = bl.armyOwnerContainer.mobs[0];
                wd.army.ForEach((d) =>
                {
                    UnitStackBase us = bl.stackContainer.getStackById(d.stackId);
                    // Stacks that already exist are left alone, so repeated calls do not duplicate
                    // units.
                    if (null == us)
                    {
                        // создаем заново
                        Neighbors distDirection = Neighbors.LEFT;
                        CellBase cell = bl.arenaBoardBase.findFreeCell();
                        if (null == cell)
                        {
                            _log.Error("WaveModeData._createUnitsFromWave(): Can't find free cell.");
                            // return leaves only this army entry's lambda; the remaining entries
                            // are still processed.
                            return;
                        }

                        StackDescription sd = new StackDescription(d.creatureId, d.count);
                        // The stack is created with the wave's own stackId so its id matches the
                        // snapshot, and its direction is always LEFT.
                        UnitStackBase tempStack = UnitStackBase.createMob(mob, cell, sd, bl, d.stackId, distDirection);

                        if (null == tempStack)
                        {
                            _log.Error("WaveModeData._createUnitsFromWave(): Error create creatureId={0} for wave={1} armyTemplateId={2}", 
                                d.creatureId, 
                                wd.waveNum,
                                waveModeInfo.armyTemplateId);
                            return;
                        }

                        if (!bl.stackContainer.addStack(tempStack))
                        {
                            _log.Error("WaveModeData._createUnitsFromWave(): Can't add stack mob in 'stackContainer', creatureId={0}, mob objectId={1}, for wave={2} armyTemplateId={3}",
                                    d.creatureId,
                                    mob.objectId,
                                    wd.waveNum,
                                    waveModeInfo.armyTemplateId);
                            return;
                        }

                        if (!bl.arena.createForWaveMode(tempStack, false))
                        {
                            _log.Error("WaveModeData._createUnitsFromWave(): Error create unit '{0}', creatureId={1}, wave={2}, armyTemplateId={3}", 
                                    tempStack.unitBase.unitDescription.atomName, 
                                    tempStack.unitBase.creatureId,
                                    wd.waveNum,
                                    waveModeInfo.armyTemplateId);
                        }

                        // The description is added to the mob army even when arena creation
                        // failed, since that failure alone does not return early.
                        mob.army.Add(sd);
                    }
                });
            }
        }
    }
}
