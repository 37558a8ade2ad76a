/*
 * Holds one challenge task row tied to a boss, and picks one task at random for a boss by weight.
 * Pick first keeps the boss's tasks whose SpecialValue appears in the caller's lists, then draws
 * among the survivors in proportion to Weight using Unity's random generator.
 */
using System.Collections.Generic;
using System.Linq;
using GameFramework.DataTable;
using LitJson;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public class DRChallengeTask : IDataRow
    {
        public int Id
        {
            get;
            private set;
        }

        public int BossId
        {
            get;
            private set;
        }

        public ChallengeType Type
        {
            get;
            private set;
        }

        public int SpecialValue
        {
            get;
            private set;
        }

        public int Target
        {
            get;
            private set;
        }

        public int Weight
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
            BossId = int.Parse(dataDatas[index++]);
            // Cast to ChallengeType with no range check.
            Type = (ChallengeType) int.Parse(dataDatas[index++]);
            SpecialValue = int.Parse(dataDatas[index++]);
            Target = int.Parse(dataDatas[index++]);
            Weight = int.Parse(dataDatas[index++]);
        }

        public static DRChallengeTask Pick(int bossId, List<int> starCounts, List<int> burgerIds)
        {
            var tasks = GameEntry.DataTable.GetDataTable<DRChallengeTask>().GetDataRows(p => p.BossId == bossId);
            var targetTasks = new List<DRChallengeTask>(tasks.Length);
            // Burger-count task types match SpecialValue against burgerIds; every other type
            // matches it against starCounts.
            foreach (var task in tasks)
            {
                if (task.Type == ChallengeType.BurgerCount
                    || task.Type == ChallengeType.GoldenBurgerCount)
                {
                    if (burgerIds.Contains(task.SpecialValue))
                    {
                        targetTasks.Add(task);
                    }
                }
                else
                {
                    if (starCounts.Contains(task.SpecialValue))
                    {
                        targetTasks.Add(task);
                    }
                }
            }

            int totalWeight = targetTasks.Sum(p => p.Weight);
            // The upper bound is exclusive in the int overload of Random.Range, so rand runs from
            // 0 to totalWeight - 1 and each task takes as many values as its weight. If no task
            // is eligible, or all weigh 0, nothing is returned, so the result is null.
            int rand = UnityEngine.Random.Range(0, totalWeight);
            int cur = 0;
            foreach (var task in targetTasks)
            {
                // Weights accumulate in list order. With weights {3, 1, 2} and rand 4, the running
                // total goes 3, 4, 6, and only at the third task is rand below it.
                cur += task.Weight;
                if (rand < cur)
                {
                    return task;
                }
            }

            return null;
        }
        
        private void AvoidJIT()
        {
            new Dictionary<int, DRChallengeTask>();
        }
    }
}
