/*
 * Runs one pooled customer entity in a burger-serving scene, from spawning through being served to
 * walking off. OnShow resets the per-visit state. It then either plays a VIP entry or builds a
 * random non-VIP look from part-table rows, and it loads a demand or boss panel asynchronously.
 * While goSeat is set, OnUpdate walks the customer and fires CustomerReadyEvent both on arrival
 * and after leaving. GotAnBurger advances the served count that GotEnough checks and updates the
 * panel and face. Sorting order is raised on arrival, lowered on leaving and raised again in
 * OnHide, so a pooled entity's renderers end where they started.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameFramework;
using GameFramework.Event;
using GameFramework.Resource;

namespace BurgerIdle
{
    public class Customer : Person
    {
        /// <summary>
        /// Set only in OnShow from CustomerData. When it is non-null the customer counts toward the
        /// task target, shows a boss panel instead of the demand panel, and gets no coin popups.
        /// </summary>
        public DRChallengeTask ChallengeTask { get; private set; }

        /// <summary>
        /// Seat index copied from CustomerData in OnShow. The same index picks a non-VIP's entry
        /// side (below 3 is left, otherwise right) and its walk target.
        /// </summary>
        public int CustomerIndex { get; set; }

        /// <summary>
        /// Copied from CustomerData in OnShow. A VIP skips the random look, the sorting changes and
        /// the global customer count, and reacts to burgers with its eat animation instead of
        /// demand items.
        /// </summary>
        public bool IsVip { get; private set; }

        /// <summary>
        /// Destination coordinate: an x for walking non-VIPs and leaving VIPs, but a y for an
        /// arriving VIP. OnShow sets it only for non-VIPs, so a VIP needs SetTargetPosition before
        /// GoSeat, or the value from an earlier visit is used.
        /// </summary>
        float targetPos;
        /// <summary>
        /// While true, OnUpdate moves the customer each frame; it is cleared once the destination
        /// is reached.
        /// </summary>
        bool goSeat = false;
        /// <summary>
        /// Offset that SetOrder adds and ResetOrder subtracts twice; zero means it has not been
        /// computed yet for this visit.
        /// </summary>
        int sortingOrderCnt = 0;
        bool isLeaving = false;
        /// <summary>
        /// Per-frame step for horizontal movement, not scaled by frame time. It is 0.02 unless the
        /// Customer_Movement parameter row overrides it.
        /// </summary>
        float Speed;
        public DRCustomer DRCustomer { get; private set; }
        /// <summary>
        /// burgerPanel serves regular customers and bossPanel serves challenge customers. Each is
        /// assigned inside an asynchronous load callback in OnShow and destroyed in OnHide.
        /// </summary>
        private GameObject burgerPanel = null;
        private GameObject bossPanel = null;
        /// <summary>
        /// One demand item per wanted burger, added in order by the Panel_Item load in OnUpdate.
        /// GotAnBurger marks item number gotBurgerCount as finished.
        /// </summary>
        private List<GameObject> wantBurgerList;
        /// <summary>
        /// Base position: the rest y for the walking bob, and where OnHide puts the entity back.
        /// For a VIP it is recorded only when the VIP_In tween completes.
        /// </summary>
        private Vector3 orgPos;
        /// <summary>
        /// The eye and mouth each keep a normal sprite and an optional changed one, so
        /// ChangeImageCo can flash the changed face and restore it.
        /// </summary>
        private Sprite mouthSprite = null;
        private Sprite changedMouthSprite = null;
        private DRParts mouthPart = null;
        private Sprite eyeSprite = null;
        private Sprite changedEyeSprite = null;
        private DRParts eyePart = null;
        /// <summary>
        /// Bob direction: true steps y up, false steps it down. It flips at each turning point 0.1
        /// above or below orgPos.y.
        /// </summary>
        bool uping = false;
        /// <summary>
        /// True when a non-VIP entered on the left (x not above 0) and so walks right.
        /// SetLeavingFlag uses it to send the customer off in the same direction.
        /// </summary>
        bool leftToRight = false;
        /// <summary>
        /// One-shot guards, so SetOrder and ResetOrder each change the sorting order once per
        /// visit. OnHide clears setOrderFlag for its own SetOrder call.
        /// </summary>
        bool setOrderFlag = false;
        bool resetOrderFlag = false;

        /// <summary>
        /// Shows the changed eye and mouth sprites, where they were loaded, for 0.1 seconds, then
        /// puts back the normal sprites. GotAnBurger starts it for each wanted burger except the
        /// last.
        /// </summary>
        IEnumerator ChangeImageCo()
        {
            var eyeObj = transform.Find("Head/Face/Eye").gameObject;
            var eyeRenderer = eyeObj.GetComponent<SpriteRenderer>();
            var mouthObj = transform.Find("Head/Face/Mouth").gameObject;
            var mouthRenderer = mouthObj.GetComponent<SpriteRenderer>();

            if (changedMouthSprite != null)
            {
                mouthRenderer.sprite = changedMouthSprite;
            }
            if (changedEyeSprite != null)
            {
                eyeRenderer.sprite = changedEyeSprite;
            }

            yield return new WaitForSeconds(0.1f);

            mouthRenderer.sprite = mouthSprite;
            eyeRenderer.sprite = eyeSprite;
        }
        
        /// <summary>
        /// Done when the served count reaches the challenge target during a challenge, otherwise
        /// the wanted count. For example, with WantBurgerCount 3, two served burgers give false and
        /// three give true.
        /// </summary>
        public override bool GotEnough()
        {
            if (Global.InChallenge && ChallengeTask != null)
            {
                return gotBurgerCount >= ChallengeTask.Target;
            }
            else
            {
                return gotBurgerCount >= WantBurgerCount;
            }
        }
        /// <summary>
        /// Records one served burger. A challenge customer only counts it, and only golden ones for
        /// a GoldenBurgerCount task, then updates the boss panel. Other customers mark their demand
        /// item or replay the eat animation, then count the burger and pop up its coin value.
        /// </summary>
        public override void GotAnBurger(DRBurger burger, bool isGolden)
        {
            if (ChallengeTask != null)
            {
                // With a GoldenBurgerCount task, regular burgers are handed over but never counted
                // toward the target.
                if (ChallengeTask.Type == ChallengeType.GoldenBurgerCount)
                {
                    if (isGolden)
                    {
                        gotBurgerCount++;
                    }
                }
                else
                {
                    gotBurgerCount++;
                }
                // bossPanel comes from an asynchronous load, so burgers served before it exists
                // are counted but not shown.
                if (bossPanel != null)
                {
                    BossDemand demand = bossPanel.GetComponent<BossDemand>();
                    demand.UpdateValue(gotBurgerCount);
                }
            }
            else
            {
                if (!IsVip)
                {
                    // gotBurgerCount still holds the pre-increment value here, so it indexes the
                    // item being completed. With three items, the first and second burgers flash
                    // the face through ChangeImageCo, and the third leaves the changed eye and
                    // mouth showing. If no items have been built yet, nothing is marked.
                    if (wantBurgerList != null && wantBurgerList.Count > gotBurgerCount)
                    {
                        GameObject item = wantBurgerList.ElementAt(gotBurgerCount);
                        var finishMark = item.transform.Find("Image_Finish");
                        finishMark.gameObject.SetActive(true);

                        if (wantBurgerList.Count > gotBurgerCount + 1)
                        {
                            StartCoroutine(ChangeImageCo());
                        }
                        else
                        {
                            var eyeObj = transform.Find("Head/Face/Eye").gameObject;
                            var eyeRenderer = eyeObj.GetComponent<SpriteRenderer>();
                            var mouthObj = transform.Find("Head/Face/Mouth").gameObject;
                            var mouthRenderer = mouthObj.GetComponent<SpriteRenderer>();

                            if (changedMouthSprite != null)
                            {
                                mouthRenderer.sprite = changedMouthSprite;
                            }
                            if (changedEyeSprite != null)
                            {
                                eyeRenderer.sprite = changedEyeSprite;
                            }
                        }
                    }
                }
                else
                {
                    // A VIP has no demand items. Stopping a running eat clip and queuing it again
                    // makes each burger trigger its own eat animation.
                    Animation anim = GetComponent<Animation>();
                    if (anim.IsPlaying(DRCustomer.EatAnimation))
                    {
                        anim.Stop(DRCustomer.EatAnimation);
                    }
                    anim.PlayQueued(DRCustomer.EatAnimation);
                }
                gotBurgerCount++;

                // Spawns the coin popup as a child of the customer. Once Point_ZoomOut completes,
                // the popup destroys itself, and Point_In plays it in after its text is set.
                ItemResourceHelper.SharedInstance().LoadBurgerPoint((go) =>
                {
                    var pointObj = GameObject.Instantiate<GameObject>(go, transform);
                    if (IsVip)
                    {
                        // VIP popups sit 0.5 units below the prefab's local position.
                        pointObj.transform.localPosition -= new Vector3(0, 0.5f, 0);
                    }
                    var text = pointObj.GetComponentInChildren<Text>();
                    var components = pointObj.GetComponents<DOTweenAnimation>();
                    var pointTween = components.FirstOrDefault(p => p.id == "Point_In");
                    var zoomOutTween = components.FirstOrDefault(p => p.id == "Point_ZoomOut");
                    zoomOutTween.tween.OnComplete(() =>
                    {
                        Destroy(pointObj);
                    });

                    // A burger with IsAdvBurger equal to 1 is priced by AdvBurgerCoin. Other
                    // burgers use BurgerCoin with the golden flag, converted through its string
                    // form to a BigInteger and formatted by CustomString.
                    if (burger.IsAdvBurger == 1)
                    {
                        text.text = new BigInteger(BurgerUtility.AdvBurgerCoin().ToString()).CustomString();
                    }
                    else
                    {
                        text.text = new BigInteger(BurgerUtility.BurgerCoin(burger, isGolden).ToString()).CustomString();
                    }
                    pointTween.DOPlayById("Point_In");
                });
            }
        }

        public override DRChallengeTask GetChallengeTask()
        {
            return ChallengeTask;
        }

        public void SetTargetPosition(float p)
        {
            targetPos = p;
        }

        /// <summary>
        /// Starts the exit. It picks an off-screen x of -7 or 7, sets isLeaving and goSeat so
        /// OnUpdate walks the customer out, and plays the closing tween on whichever panel exists.
        /// A VIP picks a side at random with even odds. A non-VIP keeps walking the way it came in,
        /// so one that entered on the right (leftToRight false) exits at -7.
        /// </summary>
        public void SetLeavingFlag()
        {
            if (IsVip)
            {
                float flip = UnityEngine.Random.Range(0f, 1f);
                if (flip > 0.5f)
                {
                    SetTargetPosition(-7);
                } else
                {
                    SetTargetPosition(7);
                }
            } else {
                if (!leftToRight)
                {
                    SetTargetPosition(-7);
                }
                else
                {
                    SetTargetPosition(7);
                }
            }
            isLeaving = true;
            SetGoSeat();
            if (burgerPanel != null)
            {
                // Demand_Finish is searched among the burger panel's children, while the boss
                // panel's Demand_ZoomOut is looked up on its root object.
                var list = burgerPanel.GetComponentsInChildren<DOTweenAnimation>();
                var tween = list.FirstOrDefault(p => p.id == "Demand_Finish");
                tween.DOPlayById("Demand_Finish");
            }
            if (bossPanel != null)
            {
                var list = bossPanel.GetComponents<DOTweenAnimation>();
                var tween = list.FirstOrDefault(p => p.id == "Demand_ZoomOut");
                tween.DOPlayById("Demand_ZoomOut");
            }
        }

        public bool GetLeavingFlag()
        {
            return isLeaving;
        }

        /// <summary>
        /// Entities are pooled, so every per-visit field is reset first. userData must be a
        /// CustomerData, or the cast throws. VIPs then play their entry, while regular customers
        /// get a random look, a seat side, a walk target and a demand panel. Finally the entity is
        /// attached under CustomerData.ParentId.
        /// </summary>
        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            sortingOrderCnt = 0;
            goSeat = false;
            burgerPanel = null;
            bossPanel = null;
            gotBurgerCount = 0;
            setOrderFlag = false;
            resetOrderFlag = false;
            isLeaving = false;
            mouthPart = null;
            changedMouthSprite = null;
            mouthSprite = null;
            eyePart = null;
            changedEyeSprite = null;
            eyeSprite = null;

            CustomerData customerData = (CustomerData)userData;
            ChallengeTask = customerData.ChallengeTask;
            DRCustomer = GameEntry.DataTable.GetDataTable<DRCustomer>().GetDataRow(customerData.DRCustomerId);
            if (ChallengeTask != null)
            {
                // Counts each shown challenge customer in a global counter.
                Global.TaskCommonUserRealCnt++;
            }

            Speed = 0.02f;
            // Movement speed can be tuned from the DRParam table. The value is parsed with the
            // invariant culture, so a decimal point reads the same under any locale.
            var param = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => p.Name == "Customer_Movement");
            if(param != null)
            {
                Speed = float.Parse(param.Value, CultureInfo.InvariantCulture);
            }

            IsVip = customerData.IsVip;
            if (IsVip)
            {
                // orgPos is taken only when VIP_In completes, so a VIP's base position is wherever
                // the entry tween ends.
                var tween = GetComponent<DOTweenAnimation>();
                tween.tween.OnComplete(() =>
                {
                    orgPos = transform.position;
                });
                tween.DOPlayById("VIP_In");
                Animation anim = GetComponent<Animation>();
                // Each clip is played, sampled at time 0 and disabled. This puts the rig in every
                // clip's first-frame pose without leaving any clip running.
                foreach (AnimationState state in anim)
                {
                    anim.Play(state.name);
                    state.time = 0;
                    state.enabled = true;
                    anim.Sample();
                    state.enabled = false;
                }
            }
            else
            {
                // Non-VIPs are added to the global customer count. SetOrder uses that count for
                // the sorting offset, and OnHide decrements it.
                Global.IncreaseCustomerCount();

                // Sex is 1 or 2 with equal odds; part rows with Sex 0 fit both.
                int sex = 0;
                float sexRoll = UnityEngine.Random.Range(0f, 1f);
                if (sexRoll < 0.5f)
                {
                    sex = 1;
                }
                else
                {
                    sex = 2;
                }
                var sceneId = GameEntry.PersistentData.GetCurrentLevel();

                // Each category is filtered to rows matching the sex and unlocked at or below the
                // current level, and one row is then picked uniformly. Random.Range with int
                // arguments excludes the maximum, so with 4 rows the indices 0 to 3 are possible.
                var eyes = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.Eye 
                                                                                    && (p.Sex == 0 || p.Sex == sex)
                                                                                    && p.SceneId <= sceneId);
                var eyeCount = eyes.Count();
                var eyeIndex = UnityEngine.Random.Range(0, eyeCount);

                eyePart = eyes.ElementAt(eyeIndex);
                // Sprites load asynchronously, and each callback looks up its child renderer when
                // it fires, so parts appear as their loads complete.
                ItemResourceHelper.SharedInstance().LoadCustomerRes(eyePart.Image, (sp) =>
                {
                    var obj = transform.Find("Head/Face/Eye").gameObject;
                    var sr = obj.GetComponent<SpriteRenderer>();
                    eyeSprite = sp;
                    sr.sprite = sp;
                });
                // The changed image is optional. When it is absent, changedEyeSprite stays null
                // and the face flash leaves the eye unchanged.
                if (!string.IsNullOrEmpty(eyePart.ChangedImage))
                {
                    ItemResourceHelper.SharedInstance().LoadCustomerRes(eyePart.ChangedImage, (sp) =>
                    {
                        changedEyeSprite = sp;
                    });
                }

                var faces = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.Face 
                                                                                    && (p.Sex == 0 || p.Sex == sex)
                                                                                    && p.SceneId <= sceneId);
                var faceCount = faces.Count();
                var faceIndex = UnityEngine.Random.Range(0, faceCount);

                ItemResourceHelper.SharedInstance().LoadCustomerRes(faces.ElementAt(faceIndex).Image, (sp) =>
                {
                    var obj = transform.Find("Head/Face").gameObject;
                    var sr = obj.GetComponent<SpriteRenderer>();
                    sr.sprite = sp;
                });

                var hairs = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.Hair
                                                                                    && (p.Sex == 0 || p.Sex == sex)
                                                                                    && p.SceneId <= sceneId);
                var hairCount = hairs.Count();
                var hairIndex = UnityEngine.Random.Range(0, hairCount);

                ItemResourceHelper.SharedInstance().LoadCustomerRes(hairs.ElementAt(hairIndex).Image, (sp) =>
                {
                    var obj = transform.Find("Head/HairFront").gameObject;
                    var sr = obj.GetComponent<SpriteRenderer>();
                    sr.sprite = sp;
                });
                // Only sex 2 uses a back-hair layer. Otherwise, or for a hair without one, it is
                // cleared, because a pooled entity may still hold one from a previous visit.
                if (sex == 2)
                {
                    if (hairs.ElementAt(hairIndex).SecondImage != null)
                    {
                        ItemResourceHelper.SharedInstance().LoadCustomerRes(hairs.ElementAt(hairIndex).SecondImage, (sp) =>
                        {
                            var obj = transform.Find("Head/HairBack").gameObject;
                            var sr = obj.GetComponent<SpriteRenderer>();
                            sr.sprite = sp;
                        });
                    } else
                    {
                        transform.Find("Head/HairBack").GetComponent<SpriteRenderer>().sprite = null;
                    }
                } else
                {
                    var obj = transform.Find("Head/HairBack").gameObject;
                    var sr = obj.GetComponent<SpriteRenderer>();
                    sr.sprite = null;
                }

                var eyebrows = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.EyeBrow
                                                                                    && (p.Sex == 0 || p.Sex == sex)
                                                                                    && p.SceneId <= sceneId);
                var eyebrowCount = eyebrows.Count();
                var eyebrowIndex = UnityEngine.Random.Range(0, eyebrowCount);

                ItemResourceHelper.SharedInstance().LoadCustomerRes(eyebrows.ElementAt(eyebrowIndex).Image, (sp) =>
                {
                    var obj = transform.Find("Head/Face/Eyebow").gameObject;
                    var sr = obj.GetComponent<SpriteRenderer>();
                    sr.sprite = sp;
                });

                var mouths = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.Mouth 
                                                                                    && (p.Sex == 0 || p.Sex == sex)
                                                                                    && p.SceneId <= sceneId);
                var mouthCount = mouths.Count();
                var mouthIndex = UnityEngine.Random.Range(0, mouthCount);

                mouthPart = mouths.ElementAt(mouthIndex);
                ItemResourceHelper.SharedInstance().LoadCustomerRes(mouthPart.Image, (sp) =>
                {
                    var obj = transform.Find("Head/Face/Mouth").gameObject;
                    var sr = obj.GetComponent<SpriteRenderer>();
                    mouthSprite = sp;
                    sr.sprite = sp;
                });
                if (!string.IsNullOrEmpty(mouthPart.ChangedImage))
                {
                    ItemResourceHelper.SharedInstance().LoadCustomerRes(mouthPart.ChangedImage, (sp) =>
                    {
                        changedMouthSprite = sp;
                    });
                }

                // The entity type chooses between short and tall body rows; both draw on
                // Body/BodyMain.
                if (customerData.TypeId == Constant.EntityData.ShortCustomer)
                {
                    var bodies = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.ShortBody
                                                                                        && (p.Sex == 0 || p.Sex == sex)
                                                                                        && p.SceneId <= sceneId);
                    var bodyCount = bodies.Count();
                    var bodyIndex = UnityEngine.Random.Range(0, bodyCount);

                    ItemResourceHelper.SharedInstance().LoadCustomerRes(bodies.ElementAt(bodyIndex).Image, (sp) =>
                    {
						var obj = transform.Find("Body/BodyMain").gameObject;
						var sr = obj.GetComponent<SpriteRenderer>();
						sr.sprite = sp;
                    
                    });
                }
                else
                {
                    var bodies = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.TallBody
                                                                                        && (p.Sex == 0 || p.Sex == sex)
                                                                                        && p.SceneId <= sceneId);
                    var bodyCount = bodies.Count();
                    var bodyIndex = UnityEngine.Random.Range(0, bodyCount);

                    ItemResourceHelper.SharedInstance().LoadCustomerRes(bodies.ElementAt(bodyIndex).Image, (sp) =>
                    {
						var obj = transform.Find("Body/BodyMain").gameObject;
						var sr = obj.GetComponent<SpriteRenderer>();
						sr.sprite = sp;
                    });
                }

                var clothes = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.Clothes
                                                                                    && (p.Sex == 0 || p.Sex == sex)
                                                                                    && p.SceneId <= sceneId);
                var clothesCount = clothes.Count();
                var clothesIndex = UnityEngine.Random.Range(0, clothesCount);

                ItemResourceHelper.SharedInstance().LoadCustomerRes(clothes.ElementAt(clothesIndex).Image, (sp) =>
                {
                    var obj = transform.Find("Body/Clothes").gameObject;
                    var sr = obj.GetComponent<SpriteRenderer>();
                    sr.sprite = sp;
                });

                var trousers = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.Trousers
                                                                                    && (p.Sex == 0 || p.Sex == sex)
                                                                                    && p.SceneId <= sceneId);
                var trousersCount = trousers.Count();
                var trousersIndex = UnityEngine.Random.Range(0, trousersCount);

                ItemResourceHelper.SharedInstance().LoadCustomerRes(trousers.ElementAt(trousersIndex).Image, (sp) =>
                {
                    var obj = transform.Find("Body/Trousers").gameObject;
                    var sr = obj.GetComponent<SpriteRenderer>();
                    sr.sprite = sp;
                });

                // Each accessory slot is cleared first, because a pooled entity may still show one
                // from a previous visit, and is then filled with a 50% chance. Only headwear
                // checks for an empty row set before picking.
                float accessoryRoll = UnityEngine.Random.Range(0f, 1f);
                var necklaceObj = transform.Find("Body/Neckless").gameObject;
                var necklaceRenderer = necklaceObj.GetComponent<SpriteRenderer>();
                necklaceRenderer.sprite = null;
                if (accessoryRoll < 0.5f)
                {

                    var necklaces = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.Neckless
                                                                                        && (p.Sex == 0 || p.Sex == sex)
                                                                                        && p.SceneId <= sceneId);
                    var necklaceCount = necklaces.Count();
                    var necklaceIndex = UnityEngine.Random.Range(0, necklaceCount);
                    
                    ItemResourceHelper.SharedInstance().LoadCustomerRes(necklaces.ElementAt(necklaceIndex).Image, (sp) =>
                    {
                        var obj = transform.Find("Body/Neckless").gameObject;
                        var sr = obj.GetComponent<SpriteRenderer>();
                        sr.sprite = sp;
                    });
                }

                var glassesObj = transform.Find("Head/Face/Glasses").gameObject;
                var glassesRenderer = glassesObj.GetComponent<SpriteRenderer>();
                glassesRenderer.sprite = null;
                accessoryRoll = UnityEngine.Random.Range(0f, 1f);
                if (accessoryRoll < 0.5f)
                {
                    var glasses = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.Glass
                                                                                        && (p.Sex == 0 || p.Sex == sex)
                                                                                        && p.SceneId <= sceneId);
                    var glassesCount = glasses.Count();
                    var glassesIndex = UnityEngine.Random.Range(0, glassesCount);
                    
                    ItemResourceHelper.SharedInstance().LoadCustomerRes(glasses.ElementAt(glassesIndex).Image, (sp) =>
                    {
                        var obj = transform.Find("Head/Face/Glasses").gameObject;
                        var sr = obj.GetComponent<SpriteRenderer>();
                        sr.sprite = sp;
                    });
                }

                var headwearObj = transform.Find("Head/HeadDecoration").gameObject;
                var headwearRenderer = headwearObj.GetComponent<SpriteRenderer>();
                headwearRenderer.sprite = null;
                accessoryRoll = UnityEngine.Random.Range(0f, 1f);
                if (accessoryRoll < 0.5f)
                {
                    var headwears = GameEntry.DataTable.GetDataTable<DRParts>().GetDataRows(p => p.PartCategory == DRParts.CustomerPartCategory.HeadWear
                                                                                        && (p.Sex == 0 || p.Sex == sex)
                                                                                        && p.SceneId <= sceneId);
                    var headwearCount = headwears.Count();
                    if (headwearCount > 0)
                    {
                        var headwearIndex = UnityEngine.Random.Range(0, headwearCount);

                        ItemResourceHelper.SharedInstance().LoadCustomerRes(headwears.ElementAt(headwearIndex).Image, (sp) =>
                        {
                            var obj = transform.Find("Head/HeadDecoration").gameObject;
                            var sr = obj.GetComponent<SpriteRenderer>();
                            sr.sprite = sp;
                        });
                    }
                }

                // Seats 0 to 2 start on the left (negative x) and the rest on the right. The spawn
                // x is mirrored when it is on the wrong side, so x 5 for seat 1 becomes -5.
                if (customerData.SeatIndex < 3)
                {
                    if (transform.position.x > 0)
                    {
                        var pos = transform.position;
                        pos.x *= -1;
                        transform.position = pos;
                    }
                } else
                {
                    if (transform.position.x < 0)
                    {
                        var pos = transform.position;
                        pos.x *= -1;
                        transform.position = pos;
                    }
                }
                // Walk direction follows from the final side; an x of exactly 0 counts as
                // left-to-right.
                if (transform.position.x > 0)
                {
                    leftToRight = false;
                } else
                {
                    leftToRight = true;
                }

                orgPos = transform.position;
                // The seat index is turned into the x the customer walks to.
                SetTargetPosition(BurgerUtility.CustomerIndexToPos(customerData.SeatIndex));

                // load burger demand panel
                if (ChallengeTask == null)
                {
                    if (burgerPanel == null)
                    {
                        // Both panels were just reset to null and are assigned only inside these
                        // callbacks. Code that uses them checks for null, because the load may
                        // still be pending.
                        GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("Burger_Demand"),
                            new LoadAssetCallbacks((assetName, asset, duration, data) =>
                            {
                                GameObject panel = asset as GameObject;
                                burgerPanel = GameObject.Instantiate<GameObject>(panel, transform);
                            }));
                    }
                }
                else
                {
                    // load Boss burger panel
                    if (bossPanel == null)
                    {
                        GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("Boss_Demand"),
                            new LoadAssetCallbacks((assetName, asset, duration, data) =>
                            {
                                GameObject panel = asset as GameObject;
                                bossPanel = GameObject.Instantiate<GameObject>(panel, transform);
                                var demand = bossPanel.GetComponent<BossDemand>();
                                // The boss panel is initialised with the task, so GotAnBurger's
                                // UpdateValue calls show progress against it.
                                demand.InitChallengeData(ChallengeTask);
                            }));
                    }
                }
                // Only capacity is reserved here; items are added when the demand panel zooms in
                // after arrival. A VIP keeps whatever list it already had.
                wantBurgerList = new List<GameObject>(WantBurgerCount);
            }
            CustomerIndex = customerData.SeatIndex;

            GameEntry.Entity.AttachEntity(Id, customerData.ParentId);
        }

        /// <summary>
        /// Starts the walk in; OnUpdate then moves the customer until it reaches targetPos.
        /// </summary>
        public void GoSeat()
        {
            SetGoSeat();
        }

        void SetGoSeat()
        {
            goSeat = true;
        }

        void ResetGoSeat()
        {
            goSeat = false;
        }

        /// <summary>
        /// Moves the customer one step per frame while goSeat is set, and does nothing while the
        /// game is paused. Walkers move x toward targetPos by Speed and bob y by 0.01 each frame
        /// within 0.1 of orgPos.y, while an arriving VIP slides on y only. On reaching the target,
        /// the walk stops and CustomerReadyEvent fires.
        /// </summary>
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            if (GameEntry.Base.IsGamePaused)
                return;

            if (goSeat)
            {
                var target = transform.position;
                if (IsVip)
                {
                    if (isLeaving)
                    {
                        Animation anim = GetComponent<Animation>();
                        // While a VIP walks off, its leave animation is queued on every frame.
                        anim.PlayQueued(DRCustomer.GetPtAnimation);
                        target.x = targetPos;
                        // With uping false, ten steps of 0.01 take y from orgPos.y to orgPos.y -
                        // 0.1, where uping flips. Twenty more steps reach orgPos.y + 0.1, and so
                        // on. The 0.001 tolerance absorbs float drift over those steps.
                        if (uping)
                        {
                            target.y = orgPos.y + 0.1f;
                        } else
                        {
                            target.y = orgPos.y - 0.1f;
                        }
                        // Only the x of the MoveTowards result is used; y follows the fixed 0.01
                        // step instead. MoveTowards never overshoots, so x lands exactly on
                        // targetPos and the 0.001 check below passes.
                        Vector3 np = Vector3.MoveTowards(transform.position, target, Speed);
                        float xValue = np.x;
                        float yValue;
                        if (uping)
                        {
                            yValue = transform.position.y + 0.01f;
                        }
                        else
                        {
                            yValue = transform.position.y - 0.01f;
                        }
                        transform.position = new Vector3(xValue, yValue, transform.position.z);
                        if (Mathf.Abs(transform.position.y - target.y) < 0.001f)
                        {
                            uping = !uping;
                        }

                        if (Mathf.Abs(transform.position.x - targetPos) < 0.001f)
                        {
                            ResetGoSeat();
                            var evt = ReferencePool.Acquire<CustomerReadyEvent>();
                            GameEntry.Event.Fire(this, evt);
                        }
                    } else {
                        // An arriving VIP moves only along Y toward targetPos and does not bob.
                        target.y = targetPos;
                        // Unlike the walk, this move is frame-rate independent at 8 units per
                        // second.
                        transform.position = Vector3.MoveTowards(transform.position, target, 8 * Time.deltaTime);
                        if (Mathf.Abs(transform.position.y - targetPos) < 0.001f)
                        {
                            ResetGoSeat();
                            var evt = ReferencePool.Acquire<CustomerReadyEvent>();
                            GameEntry.Event.Fire(this, evt);
                        }
                    }
                } else
                {
                    if (GetLeavingFlag())
                    {
                        // reset sorting order if leaving
                        ResetOrder();
                    }
                    target.x = targetPos;
                    if (uping)
                    {
                        target.y = orgPos.y + 0.1f;
                    }
                    else
                    {
                        target.y = orgPos.y - 0.1f;
                    }
                    // Same bob and stepping as the leaving VIP above: x advances by Speed, and y
                    // moves 0.01 toward the current turning point.
                    Vector3 np = Vector3.MoveTowards(transform.position, target, Speed);
                    float xValue = np.x;
                    float yValue;
                    if (uping)
                    {
                        yValue = transform.position.y + 0.01f;
                    }
                    else
                    {
                        yValue = transform.position.y - 0.01f;
                    }
                    transform.position = new Vector3(xValue, yValue, transform.position.z);
                    if (Mathf.Abs(transform.position.y - target.y) < 0.001f)
                    {
                        uping = !uping;
                    }

                    if (Mathf.Abs(transform.position.x - targetPos) < 0.001f)
                    {
                        // set order
                        SetOrder();
                        // Snaps y back to the base, so a customer that has arrived or left doesn't
                        // stay mid-bob.
                        transform.position = new Vector3(xValue, orgPos.y, transform.position.z);
                        ResetGoSeat();
                        var evt = ReferencePool.Acquire<CustomerReadyEvent>();
                        GameEntry.Event.Fire(this, evt);
                        // Only an arriving customer opens its panel; a leaving one stops after
                        // firing the event.
                        if (!isLeaving)
                        {
                            if (burgerPanel != null)
                            {
                                var list = burgerPanel.GetComponents<DOTweenAnimation>();
                                var tween = list.FirstOrDefault(p => p.id == "Demand_ZoomIn");
                                // Demand items are built only after Demand_ZoomIn completes.
                                // Panel_Item is then loaded and instantiated WantBurgerCount times
                                // under Canvas/Panel_Demand, each with its finish mark hidden. The
                                // burgerPanel check inside the callback skips building if the
                                // panel is gone by then.
                                tween.tween.OnComplete(() => {
                                    GameEntry.Resource.LoadAsset(AssetUtility.GetUIItemAssets("Panel_Item"),
                                        new LoadAssetCallbacks((assetName, asset, duration, userData) =>
                                        {
                                            if (burgerPanel != null)
                                            {
                                                var demandPanel = burgerPanel.transform.Find("Canvas/Panel_Demand");
                                                GameObject itempanel = (asset as GameObject);
                                                for (int i = 0; i < WantBurgerCount; i++)
                                                {
                                                    var itemObj = GameObject.Instantiate<GameObject>(itempanel, demandPanel);
                                                    itemObj.transform.Find("Image_Finish").gameObject.SetActive(false);
                                                    wantBurgerList.Add(itemObj);
                                                }
                                            }
                                        })
                                    );
                                });
                                tween.tween.Play();
                            }
                            // The boss panel only zooms in here, because InitChallengeData already
                            // filled it when it loaded.
                            if (ChallengeTask != null && bossPanel != null)
                            {
                                var list = bossPanel.GetComponents<DOTweenAnimation>();
                                var tween = list.FirstOrDefault(p => p.id == "Demand_ZoomIn");
                                tween.tween.Play();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises every child renderer's sorting order by 30 times the current customer count, so
        /// customers with a larger count draw in front; with 3 customers, each renderer gains 90.
        /// It runs once until setOrderFlag is cleared, and never for VIPs. The offset is computed
        /// only while sortingOrderCnt is 0, so later calls in the same visit reuse it.
        /// </summary>
        void SetOrder()
        {
            if (!setOrderFlag)
            {
                if (IsVip)
                {
                    return;
                }

                setOrderFlag = true;
                SpriteRenderer[] items = GetComponentsInChildren<SpriteRenderer>();
                if (sortingOrderCnt == 0)
                {
                    sortingOrderCnt = 30 * Global.GetCustomerCount();
                }
                foreach (var i in items)
                {
                    i.sortingOrder = i.sortingOrder + sortingOrderCnt;
                }
            }
        }

        /// <summary>
        /// Lowers every renderer by twice the offset, once per visit and never for VIPs. A leaving
        /// customer therefore ends below its original order: a renderer at 5, raised to 95, drops
        /// to -85.
        /// </summary>
        void ResetOrder()
        {
            if (!resetOrderFlag)
            {
                if (IsVip)
                {
                    return;
                }

                resetOrderFlag = true;
                SpriteRenderer[] items = GetComponentsInChildren<SpriteRenderer>();
                foreach (var i in items)
                {
                    i.sortingOrder = i.sortingOrder - (sortingOrderCnt * 2);
                }
            }
        }

        /// <summary>
        /// Destroys the demand items and panels, pauses and rewinds all tweens, and returns the
        /// entity to orgPos. SetOrder then runs again with its flag cleared and adds the stored
        /// offset back. After arriving, leaving and hiding, a renderer goes 5, 95, -85, 5, so the
        /// pooled entity is back at its original order. Non-VIPs are then removed from the global
        /// count.
        /// </summary>
        protected override void OnHide(object userData)
        {
            base.OnHide(userData);
            if (burgerPanel != null)
            {
                // The demand items sit inside burgerPanel, so they are destroyed only when a
                // burger panel exists.
                foreach (var i in wantBurgerList)
                {
                    Destroy(i);
                }
                Destroy(burgerPanel);
            }
            if (bossPanel != null)
            {
                Destroy(bossPanel);
            }

            DOTweenAnimation[] animations = GetComponentsInChildren<DOTweenAnimation>();
            foreach (var a in animations)
            {
                a.DOPause();
                // Rewinding returns each tween to its start, so the next OnShow plays the entry
                // and panel tweens from the beginning.
                a.DORewind();
            }

            setOrderFlag = false;
            transform.position = orgPos;
            // This call runs while sortingOrderCnt still holds this visit's offset. OnShow zeroes
            // it only afterward, when the entity is shown again.
            SetOrder();
            if (!IsVip)
            {
                Global.DecreaseCustomerCount();
            }
        }
    }
}
