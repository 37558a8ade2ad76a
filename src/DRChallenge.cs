/*
 * Holds one boss challenge row and works out which challenge the player faces next from saved
 * progress. The static lookups read the current level and the previous boss Id from
 * GameEntry.PersistentData, then search the DRChallenge table within one SceneId, treating the
 * next challenge as the row whose Id is one above the previous one. GetRewards turns the raw
 * Rewards text into typed pairs on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameFramework.DataTable;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRChallenge : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public int PrefabId
        {
            get;
            private set;
        }

        public string UIPrefab
        {
            get;
            private set;
        }

        public int SceneId
        {
            get;
            private set;
        }

        public bool FinalBoss
        {
            get;
            private set;
        }

        public BigInteger Target
        {
            get;
            private set;
        }

        public int SubRoleCount
        {
            get;
            private set;
        }

        public string SubTargetDuration
        {
            get;
            private set;
        }

        /// <summary>
        /// Kept private as raw text; callers read it through GetRewards.
        /// </summary>
        private string Rewards
        {
            get;
            set;
        }

        public int ChallengeTime // s
        {
            get;
            private set;
        }

        public string BossName
        {
            get;
            private set;
        }

        public string EatAnimation
        {
            get;
            private set;
        }
        
        public string WinAnimation
        {
            get;
            private set;
        }
        
        public string LoseAnimation
        {
            get;
            private set;
        }
        
        public string ResetAnimation
        {
            get;
            private set;
        }

        public void ParseDataRow(string dataRowText)
        {
            string[] dataDatas = dataRowText.SplitDataRow();
            int index = 0;
            index++;

            Id = int.Parse(dataDatas[index++]);
            PrefabId = int.Parse(dataDatas[index++]);
            UIPrefab = dataDatas[index++];
            SceneId = int.Parse(dataDatas[index++]);
            // bool.Parse accepts only true or false in any letter case, so a 0 or 1 in this cell
            // throws.
            FinalBoss = bool.Parse(dataDatas[index++]);
            Target = new BigInteger(dataDatas[index++]);
            SubRoleCount = int.Parse(dataDatas[index++]);
            SubTargetDuration = dataDatas[index++];
            Rewards = dataDatas[index++];
            ChallengeTime = int.Parse(dataDatas[index++]);
            BossName = dataDatas[index++];
            EatAnimation = dataDatas[index++];
            WinAnimation = dataDatas[index++];
            LoseAnimation = dataDatas[index++];
            ResetAnimation = dataDatas[index++];
        }

        public static DRChallenge CurrentChallenge()
        {
            return CurChallengeInScene();
        }
        
        /// <summary>
        /// A sceneId of 0 means the current level from persistent data. With no previous boss
        /// recorded it returns the scene's first row, and indexing [0] throws if the scene has
        /// none; otherwise it looks for the previous Id plus one, so after boss 12 it looks for 13
        /// in the same scene.
        /// </summary>
        static DRChallenge CurChallengeInScene(int sceneId = 0)
        {
            if (sceneId == 0)
            {
                sceneId = GameEntry.PersistentData.GetCurrentLevel();
            }
            int prevId = GameEntry.PersistentData.GetPrevBossId(sceneId);
            if (prevId == 0)
            {
                return GameEntry.DataTable.GetDataTable<DRChallenge>().GetDataRows(p => p.SceneId == sceneId)[0]; 
            }
            
            return GameEntry.DataTable.GetDataTable<DRChallenge>().GetDataRow(
                p => p.SceneId == sceneId && p.Id == prevId + 1);
        }
        
        /// <summary>
        /// Returns the row matching the stored previous boss Id in the current scene, one Id below
        /// what CurrentChallenge looks for.
        /// </summary>
        public static DRChallenge PrevChallenge()
        {
            int sceneId = GameEntry.PersistentData.GetCurrentLevel();
            int prevId = GameEntry.PersistentData.GetPrevBossId(sceneId);
            
            return GameEntry.DataTable.GetDataTable<DRChallenge>().GetDataRow(
                p => p.SceneId == sceneId && p.Id == prevId);
        }

        /// <summary>
        /// Walks scenes in table order and returns the first next challenge it finds; null comes
        /// back only when the lookup for every scene gives null or there are no scenes.
        /// </summary>
        public static DRChallenge NextAvailableChallenge()
        {
            DRScene[] drScenes = GameEntry.DataTable.GetDataTable<DRScene>().GetAllDataRows();
            DRChallenge drChallenge = null;
            foreach (DRScene scene in drScenes)
            {
                drChallenge = CurChallengeInScene(scene.Id);
                if (drChallenge != null)
                {
                    break;
                }
            }
            
            return drChallenge;
        }
        
        /// <summary>
        /// Counts this scene's challenges with Id at or below the previous boss Id and sets total
        /// to the scene's challenge count. For a scene with Ids 11 to 15 and previous Id 13 it
        /// returns 3 with total 5; with no previous boss it returns 0.
        /// </summary>
        public int CurrentChallengeIndex(out int total)
        {
            int prevId = GameEntry.PersistentData.GetPrevBossId(this.SceneId);
            total = GameEntry.DataTable.GetDataTable<DRChallenge>().Count(p => p.SceneId == this.SceneId);
            if (prevId == 0)
            {
                return 0;
            }
            return GameEntry.DataTable.GetDataTable<DRChallenge>().Count(p => p.SceneId == this.SceneId && p.Id <= prevId);
        }

        /// <summary>
        /// Splits on semicolons into entries, then each entry on a comma into type and amount:
        /// "1,100;2,5" gives two pairs, the first with RewardType 1 and amount 100. An entry
        /// without a comma makes prop[1] throw.
        /// </summary>
        public List<Pair<RewardType, BigInteger>> GetRewards()
        {
            var rewards = Rewards.Split(';');
            var result = new List<Pair<RewardType, BigInteger>>(rewards.Length);
            foreach(var reward in rewards)
            {
                var prop = reward.Split(',');
                result.Add(new Pair<RewardType, BigInteger>((RewardType)int.Parse(prop[0]), new BigInteger(prop[1])));
            }
            
            return result;
        }

        void AvoidJIT()
        {
            new Dictionary<int, DRChallenge>();
        }

        /// <summary>
        /// Only a final boss has a shade prefab, named by appending _Shade to UIPrefab; any other
        /// boss gets null.
        /// </summary>
        public string GetBossShadePrefab()
        {
            return FinalBoss ? string.Format("{0}_Shade", UIPrefab) : null;
        }
    }
}
