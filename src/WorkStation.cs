/*
 * Drives one burger-making station. A queue of (index, person) pairs waits for burgers, and Update
 * starts NextBurger whenever the queue is non-empty and no burger is in progress. NextBurger waits
 * a few frames and calls AddPlate, which decides whether the burger is golden, updates challenge
 * task counts and shows a Plate entity under a new negative serial id. OnPlateShown and
 * OnBurgerDone react only to that plate; BurgerOut, called from outside, clears the in-progress
 * flag and dequeues finished customers. The rest plays, hurries and rewinds the chef's body and
 * face Animation clips.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityGameFramework.Runtime;
using GameFramework;
using GameFramework.Event;
using UnityEngine.UI;
using DG.Tweening;

namespace BurgerIdle
{
    public class WorkStation : MonoBehaviour
    {
        /// <summary>
        /// Plate entity last shown by this station; set only in OnPlateShown, when the shown
        /// plate's Id equals plateId.
        /// </summary>
        Plate mPlate = null;
        int plateId = 0;
        /// <summary>
        /// Work queue where First is the customer index and Second the person; personList[0] is the
        /// entry being served, and index 3 entries are counted against the VIP burger targets.
        /// </summary>
        System.Collections.Generic.List<Pair<int, Person>> personList;
        /// <summary>
        /// True from the start of NextBurger until BurgerOut or an early return in AddPlate; while
        /// set, Update starts no other burger.
        /// </summary>
        bool burgerMaking;
        int vipBurgersMade = 0;
        /// <summary>
        /// Set while the sped-up hurry clips play; StartMakingAnimation ignores further hurry
        /// requests meanwhile and StopMakingAnimation picks the matching rewind.
        /// </summary>
        bool playingHurry = false;
        DRBurger Burger;

        /// <summary>
        /// When non-zero, replaces VipInnerBurgerCnt as the number of burgers an index 3 entry must
        /// receive before it is dequeued.
        /// </summary>
        int VipLevelupBurgerCnt = 0;
        int VipInnerBurgerCnt = 0;

        bool UsingGoldenProperty = false;

        private void Awake()
        {
            // Reset creates personList, which Update and StartNext rely on, before the event
            // subscriptions can deliver anything.
            Reset();
            GameEntry.Event.Subscribe(PlateShownEvent.EventId, OnPlateShown);
            GameEntry.Event.Subscribe(BurgerDoneEvent.EventId, OnBurgerDone);
        }

        public void SetBurger(DRBurger b)
        {
            Burger = b;
        }

        /// <summary>
        /// Leaves Burger, the VIP targets and the golden-property flag unchanged; only the queue,
        /// plate and animation state are cleared.
        /// </summary>
        public void Reset()
        {
            mPlate = null;
            plateId = 0;

            vipBurgersMade = 0;

            playingHurry = false;
            burgerMaking = false;
            personList = new System.Collections.Generic.List<Pair<int, Person>>(20);
        }

        public void UpdateVipLevelupBurgerCnt (int cnt)
        {
            VipLevelupBurgerCnt = cnt;
        }

        public void VipShown(DRCustomer vip)
        {
            VipInnerBurgerCnt = vip.BurgerCount;
        }

        public void UseGoldenProperty()
        {
            // Stopping by name before starting makes a repeated use restart the period instead of
            // running two timers whose earlier end would clear the flag too soon.
            StopCoroutine("GoldenPropertyCo");
            StartCoroutine("GoldenPropertyCo");
        }
        
        /// <summary>
        /// While the flag is set, every plate is golden. It lasts Effect seconds from the
        /// GolderBuger challenge item row. A call during a use restarts the period.
        /// </summary>
        IEnumerator GoldenPropertyCo()
        {
            UsingGoldenProperty = true;
            var dr = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(p => p.Type == PropertyType.GolderBuger);
            yield return new WaitForSeconds(dr.Effect);
            UsingGoldenProperty = false;
        }

        void AddPlate()
        {
            // Runs only with a non-empty queue, since NextBurger is started by Update after
            // checking the count.
            mPlate = null;
            Pair<int, Person> preData = personList[0];
            int index = preData.First;
            bool isGoldenBurger = false;
            // Golden if the property is active; otherwise if the front entry has index 3 and is
            // not a boss; otherwise by chance. Example: with GoldenBurgerRatio 0.1, a roll of 0.07
            // gives a golden plate and 0.4 does not.
            if (UsingGoldenProperty)
            {
                isGoldenBurger = true;
            }
            else
            {
                if (index == 3 && preData.Second.IsBoss() == false)
                {
                    isGoldenBurger = true;
                }
                if (!isGoldenBurger)
                {
                    float percent = BurgerUtility.GoldenBurgerRatio();
                    float roll = UnityEngine.Random.Range(0, 1.0F);
                    if (roll <= percent)
                    {
                        isGoldenBurger = true;
                    }
                }
            }
            

            Person nxtPerson = personList[0].Second;
            // In a challenge, a non-boss whose task count has already reached its target is
            // dropped without a plate and burgerMaking is cleared so Update can move on; otherwise
            // the count rises by one, except that golden-count tasks count only golden plates.
            if (Global.InChallenge && !nxtPerson.IsBoss())
            {
                var taskData = nxtPerson.GetChallengeTask();
                if (Global.TaskProductCnt[nxtPerson] < taskData.Target)
                {
                    if (taskData.Type == ChallengeType.GoldenBurgerCount)
                    {
                        if (isGoldenBurger)
                            Global.TaskProductCnt[nxtPerson]++;
                    }
                    else
                    {
                        Global.TaskProductCnt[nxtPerson]++;
                    }
                }
                else
                {
                    personList.RemoveAt(0);
                    burgerMaking = false;
                    return;
                }
            }
            // OnPlateShown and OnBurgerDone compare incoming plates against this id to ignore
            // plates from other stations.
            plateId = GameEntry.Entity.GenerateSerialId();
            SpriteRenderer sp = this.GetComponent<SpriteRenderer>();
            // Places the plate above the station's pivot by 21% of the station sprite's height.
            Vector3 position = new Vector3(this.transform.position.x,this.transform.position.y + sp.size.y * 0.21F,this.transform.position.z);
            GameEntry.Entity.ShowPlate(new PlateData(plateId, Constant.EntityData.Plate, 0, isGoldenBurger) { Position = position ,CustomerIndex = index});        
        }

        string GetAnimationName(string name)
        {
            // Level 1 keeps the base name; at level 3, 'C_makebody' becomes 'C_makebody_3', and
            // child paths such as 'Chief/C_makebody' get the same suffix.
            int level = GameEntry.PersistentData.GetCurrentLevel();
            if (level > 1)
                return $"{name}_{level}";
            return name;
        }

        /// <summary>
        /// Queues the idle or hurry body clip, waits to the end of the frame, then stops both
        /// clips, clears playingHurry and queues the hurry face, plus the free body clip when idle
        /// is false.
        /// </summary>
        IEnumerator ToClickIdleCo(bool idle)
        {
            GameObject makebody = transform.Find(GetAnimationName("Chief/C_makebody")).gameObject;
            Animation anim = makebody.GetComponent<Animation>();
            GameObject makeface = transform.Find(GetAnimationName("Chief/C_makeface")).gameObject;
            Animation face = makeface.GetComponent<Animation>();

            if (idle)
                anim.PlayQueued(GetAnimationName("C_makebody"));
            else
                anim.PlayQueued(GetAnimationName("C_hurrybody"));

            yield return new WaitForEndOfFrame();

            playingHurry = false;

            anim.Stop();
            face.Stop();

            face.PlayQueued(GetAnimationName("C_hurryface"));
            if (!idle)
                anim.PlayQueued(GetAnimationName("C_freebody"));
        }

        public void ToClickIdle(bool idle)
        {
            StartCoroutine(ToClickIdleCo(idle));
        }

        public void StartMakingAnimation (bool isHurry)
        {
            //制作汉堡加速播放，正在播放加速动画时，不响应制作汉堡动画
            if (playingHurry && isHurry) return;

            GameObject makebody = transform.Find(GetAnimationName("Chief/C_makebody")).gameObject;
            Animation anim = makebody.GetComponent<Animation>();
            anim.Stop();
            if (isHurry)
            {
                // Speed is set on every clip state of the body Animation, so the 2.5x hurry speed
                // stays until a non-hurry call sets it back to 1.
                foreach (AnimationState state in anim)
                {
                    state.speed = 2.5f;
                } 
                anim.PlayQueued(GetAnimationName("C_hurrybody"));
            }
            else
            {
                foreach (AnimationState state in anim)
                {
                    state.speed = 1f;
                }
                anim.PlayQueued(GetAnimationName("C_makebody"));
            }
            

            GameObject makeface = transform.Find(GetAnimationName("Chief/C_makeface")).gameObject;
            Animation face = makeface.GetComponent<Animation>();
            face.Stop();
            if (isHurry)
            {
                playingHurry = true;
                face.PlayQueued(GetAnimationName("C_hurryface"));
            }
            else
                face.PlayQueued(GetAnimationName("C_makeface"));
        }

        /// <summary>
        /// Briefly queues the normal make clips, stops them after one end of frame, clears
        /// playingHurry and falls back to the idle clips.
        /// </summary>
        IEnumerator RewindHurry()
        {
            GameObject makeface = transform.Find(GetAnimationName("Chief/C_makeface")).gameObject;
            Animation face = makeface.GetComponent<Animation>();
            face.Stop();

            GameObject makebody = transform.Find(GetAnimationName("Chief/C_makebody")).gameObject;
            Animation anim = makebody.GetComponent<Animation>();
            anim.Stop();

            face.PlayQueued(GetAnimationName("C_makeface"));
            anim.PlayQueued(GetAnimationName("C_makebody"));

            yield return new WaitForEndOfFrame();

            playingHurry = false;

            face.Stop();
            anim.Stop();
            ChefIdleAnimation(); 
        }

        /// <summary>
        /// Same sequence as RewindHurry but leaves playingHurry alone, since StopMakingAnimation
        /// takes this path only when it is already false.
        /// </summary>
        IEnumerator RewindMakingAnimation()
        {
            GameObject makebody = transform.Find(GetAnimationName("Chief/C_makebody")).gameObject;
            Animation anim = makebody.GetComponent<Animation>();
            anim.Stop();

            GameObject makeface = transform.Find(GetAnimationName("Chief/C_makeface")).gameObject;
            Animation face = makeface.GetComponent<Animation>();
            face.Stop();


            face.PlayQueued(GetAnimationName("C_makeface"));
            anim.PlayQueued(GetAnimationName("C_makebody"));
            yield return new WaitForEndOfFrame();


            anim.Stop();
            face.Stop();

            ChefIdleAnimation();
        }

        public void ChefIdleAnimation()
        {
            GameObject makeface = transform.Find(GetAnimationName("Chief/C_makeface")).gameObject;
            Animation face = makeface.GetComponent<Animation>();
            face.PlayQueued(GetAnimationName("C_freetime"));

            GameObject makebody = transform.Find(GetAnimationName("Chief/C_makebody")).gameObject;
            Animation anim = makebody.GetComponent<Animation>();
            anim.PlayQueued(GetAnimationName("C_freebody"));
        }

        /// <summary>
        /// Picks the rewind that matches whether the hurry clips are active.
        /// </summary>
        public void StopMakingAnimation()
        {
            if (playingHurry)
            {
                StartCoroutine(RewindHurry());
            }
            else
            {
                StartCoroutine(RewindMakingAnimation());
            }
        }

        /// <summary>
        /// Outside a challenge every person is served. In a challenge, a person with no task is
        /// served; burger-count and golden-count tasks need SpecialValue equal to this station's
        /// Burger.Id, star tasks need a matching BurgerStar, and any other task type is refused.
        /// Burger must be set through SetBurger first.
        /// </summary>
        public bool WouldWork(Person person)
        {
            if (Global.InChallenge)
            {
                bool would = false;
                var task =  person.GetChallengeTask();
                if(task == null)
                {
                    would = true;
                }
                else if (task.Type == ChallengeType.BurgerCount || task.Type == ChallengeType.GoldenBurgerCount)
                {
                    if (task.SpecialValue == Burger.Id)
                    {
                        would = true;
                    }
                }
                else if (task.Type == ChallengeType.StarBurgerCount && Burger.BurgerStar() == task.SpecialValue)
                {
                    would = true;
                }
                return would;
            }
            else
                return true;
        }

        public void StartNext(int index, Person person)
        {
            if (WouldWork(person) == false) return;
            if (personList == null) return;

            // An index 3 entry goes to the front, or to slot 1 while a burger is in progress so
            // the entry being served keeps its place.
            if (index == 3)
            {
                if (burgerMaking)
                {
                    personList.Insert(1, new Pair<int, Person>(index, person));
                }
                else
                {
                    personList.Insert(0, new Pair<int, Person>(index, person));
                }
            }
            else
            {
                if (Global.InChallenge)
                {
                    // Counts non-boss entries anywhere in the queue and inserts at that position.
                    // Example: [customer, boss, customer] gives 2, so the new entry goes in before
                    // the last customer.
                    int insertIdx = 0;
                    foreach (var item in personList)
                    {
                        if (item.Second.IsBoss() == false)
                            insertIdx++;
                    }
                    // Tints the board as soon as a challenge entry is queued; Update clears the
                    // tint once a challenge queue is down to one entry.
                    SetMatchColor();
                    personList.Insert(insertIdx, new Pair<int, Person>(index, person));
                }
                else
                {
                    personList.Add(new Pair<int, Person>(index, person));
                }
            }
        }

        /// <summary>
        /// Forwards only the event from this station's current plate, as a pooled WantQueueEvent.
        /// </summary>
        void OnBurgerDone(System.Object sender, GameEventArgs e)
        {
            var plate = sender as Plate;
            if (plate != null && plate.Id == plateId)
            {
                WantQueueEvent wantQueueEvent = ReferencePool.Acquire<WantQueueEvent>();
                GameEntry.Event.Fire(this, wantQueueEvent);
            }
        }

        void OnPlateShown(System.Object sender, GameEventArgs e)
        {
            var plate = sender as Plate;
            if (plate != null && plate.Id == plateId)
            {
                mPlate = plate;

                WorkStationIdleEvent idleEvent = ReferencePool.Acquire<WorkStationIdleEvent>();
                GameEntry.Event.Fire(this, idleEvent);
            }
        }

        public Plate GetCurPlate()
        {
            return mPlate;
        }

        /// <summary>
        /// Must be called to drop the subscriptions made in Awake; OnDestroy does not unsubscribe.
        /// </summary>
        public void OnHide()
        {
            GameEntry.Event.Unsubscribe(PlateShownEvent.EventId, OnPlateShown);
            GameEntry.Event.Unsubscribe(BurgerDoneEvent.EventId, OnBurgerDone);
        }

        private void OnDestroy()
        {
           // Hides the station's plate only if the entity still exists, then empties the queue.
           if (mPlate != null && GameEntry.Entity.GetEntity(mPlate.Id) != null)
            {
                GameEntry.Entity.HideEntity(mPlate.Id);
            }
            personList.Clear();
        }

        //过渡动画完成
        public void BurgerOut()
        {
            burgerMaking = false;
            // Expects the entry served by the current plate to still be at the front of the queue.
            Pair<int, Person> dataFirst = personList[0];

            // Index 3 non-boss entries stay queued until vipBurgersMade reaches the target.
            // Example: with VipLevelupBurgerCnt 0 and VipInnerBurgerCnt 3, the entry is dequeued
            // after the third burger. An index 3 boss is never removed here.
            if (dataFirst.First == 3)
            {
                if (dataFirst.Second.IsBoss() == false)
                {
                    vipBurgersMade++;
                    if (vipBurgersMade == (VipLevelupBurgerCnt == 0? VipInnerBurgerCnt : VipLevelupBurgerCnt)) //生成汉堡数量达到会员设置数量
                    {
                        personList.RemoveAt(0);
                        vipBurgersMade = 0;
                    }
                }
            }
            else
            {
                // In a challenge, regular entries are removed by AddPlate once their task target
                // is reached, not after each burger.
                if (!Global.InChallenge)
                {
                    personList.RemoveAt(0);
                }
            }
            // mPlate must have been set by OnPlateShown before this call.
            mPlate.PlayReleaseEffect();
        }

        //跟匹配客户颜色
        public void SetMatchColor()
        {
            // Board_BG is looked up under the parent, so the station needs a sibling path
            // Board/Board_BG.
            SpriteRenderer img = transform.parent.Find("Board/Board_BG").GetComponent<SpriteRenderer>();
            Color color;
            ColorUtility.TryParseHtmlString("#E64545", out color);
            img.color = color;
        }

        public void RemoveMatchColor()
        {
            SpriteRenderer img = transform.parent.Find("Board/Board_BG").GetComponent<SpriteRenderer>();
            img.color = Color.white;
        }

        IEnumerator NextBurger()
        {
            // Set before the wait so Update calls in the following frames do not start more
            // coroutines.
            burgerMaking = true;
            //等待一小段时间以保证过渡动画完成
            int waitCnt = 60;
            if (personList.Count > 0)
            {
                waitCnt = 5;
            } 
            // Yielding a plain int resumes on the next frame, so this waits waitCnt frames; Update
            // starts this only with a non-empty queue, which gives five.
            for (int i = 0; i < waitCnt; i++)
            {
                yield return i;
            }
            AddPlate();
            StopCoroutine(NextBurger());
        }

        void Update()
        {
            if (personList.Count > 0 && burgerMaking == false)
            {
                bool willWork = false;
                // In a challenge, a single queued entry is served only when TaskCommonUserRealCnt
                // is zero, and the tint is cleared on every frame where one entry remains.
                if (Global.InChallenge)
                {
                    if (personList.Count > 0)
                    {
                        if (personList.Count == 1)
                        {
                            willWork = (Global.TaskCommonUserRealCnt == 0);
                            RemoveMatchColor();
                        }
                        else
                        {
                            willWork = true;
                        }
                    }
                }
                else
                {
                    willWork = true;
                }
                if (willWork)
                {
                    StartCoroutine(NextBurger());
                }
            }
        }
    }
}
