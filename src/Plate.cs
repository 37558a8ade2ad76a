/*
 * Builds a burger on a plate entity and reports it when done. AddResource asks the entity manager
 * to show a piece; when that piece's shown event arrives, OnChildShown moves it under the Cont
 * container, sets its draw order and height, and adds it to ChildResources, or stores it as the
 * flag. Adding a top piece sets flagPlayAnim, after which OnUpdate spawns the flag above the top
 * piece and moves it to its target. PressCo then squashes the stack, fires BurgerDoneEvent and
 * counts achievements. The child-shown subscription lasts only from OnShow to OnHide, and golden
 * plates swap in a glow material once the flag appears.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GameEntry = BurgerIdle.GameEntry;
using UnityEngine;
using UnityEngine.Events;
using GameFramework;
using GameFramework.Event;
using GameFramework.Resource;
using UnityEngine.UI;

namespace BurgerIdle
{
    public class Plate : Entity
    {
        /// <summary>
        /// Number of AddResource calls since the last ResetPlate; it sets the height at which each
        /// new piece is shown.
        /// </summary>
        private int resourceAddedCount;
        /// <summary>
        /// Pieces in the order their shown events arrived. GetStackBounds and OnUpdate treat the
        /// last entry as the top of the stack, and its count sets the draw order and height in
        /// OnChildShown.
        /// </summary>
        private List<HamBurgResourceBase> ChildResources;

        public bool MainConveyorFlag { get; set; }

        /// <summary>
        /// Created once, at local (0, -0.2, -1). Every piece is moved under it, so PressCo can
        /// squash the whole stack by scaling this one transform, and OnHide finds the pieces by
        /// walking its children.
        /// </summary>
        private GameObject Cont;

        /// <summary>
        /// Set by OnChildShown when the flag entity appears and cleared by ResetPlate; while it is
        /// set, GetStackBounds measures up to the flag instead of the top piece.
        /// </summary>
        private Flag flag;
        /// <summary>
        /// Makes sure OnUpdate requests only one flag per stack.
        /// </summary>
        private bool flagShown;
        private Vector3 flagTarget;
        /// <summary>
        /// Raised by PlaySuccessEffect and cleared when the flag reaches flagTarget.
        /// </summary>
        private bool flagPlayAnim;
        private GameObject perParticle;
        private GameObject sucParticle;
        /// <summary>
        /// Reset to 1 when the flag is requested, then grown every frame in OnUpdate.
        /// </summary>
        private float flagSpeed = 0.4f;
        public bool IsGolden { get; set; }
        /// <summary>
        /// Tells ResetMat whether the glow material was swapped in.
        /// </summary>
        private bool addedGlowMat = false;
        /// <summary>
        /// The plate's first material before the glow swap. It is captured only while still null,
        /// and ResetMat gives it back to the plate, pieces and flag.
        /// </summary>
        private Material defaultMat;

        /// <summary>
        /// Last glow value applied; MatStrengthCo interpolates from it.
        /// </summary>
        private float curGlowStrength = 0f;

        public List<HamBurgResourceBase> GetChildResources()
        {
            return ChildResources;
        }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // The null check stops a second container from being made if OnInit runs again on this
            // object.
            if (Cont == null)
            {
                Cont = new GameObject();
                Cont.transform.parent = transform;
                Cont.transform.localPosition = new Vector3(0, -0.2f, -1);
            }
        }

        /// <summary>
        /// Stays -1 until OnShow copies it from PlateData.
        /// </summary>
        private int customerIndex = -1;

        private GameObject goldenParticle;
        private GameObject releaseParticle;

        /// <summary>
        /// Handle of the running PressCo, so OnHide can stop it and put the stack's scale back.
        /// </summary>
        private Coroutine pressCor = null;

        private GameObject VipBurgerObject;
        /// <summary>
        /// Loads asynchronously; the instance is parented to the plate and destroyed in OnHide.
        /// </summary>
        public void LoadVipBurger(string path)
        {
            GameEntry.Resource.LoadAsset(AssetUtility.GetVipBurgerAsset(path), typeof(GameObject), new LoadAssetCallbacks(delegate (string assetName, System.Object asset, float duration, System.Object userData)
            {
                VipBurgerObject = Instantiate((GameObject)asset, transform);
            }));
        }

        public void ShowPoints(int pts)
        {

        }

        public DRBurger Burger { get; set; }

        public int GetCustomerIndex()
        {
            return customerIndex;
        }

        /// <summary>
        /// Plates are reused, so every per-burger field is reset here before the new PlateData is
        /// read.
        /// </summary>
        protected override void OnShow(object userData)
        {
            base.OnShow(userData);
            releaseParticle = null;
            customerIndex = -1;
            flagPlayAnim = false;
            pressCor = null;
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            // Cleared so the plate shows nothing until the new sprite finishes loading.
            sr.sprite = null;
            ItemResourceHelper.SharedInstance().LoadPlateRes(sp =>
            {
                GetComponent<SpriteRenderer>().sprite = sp;
            });
            // This must come before any AddResource, because pieces report back only through this
            // event. OnHide unsubscribes.
            GameEntry.Event.Subscribe(PlateChildShownArgs.EventId, OnChildShown);
            Vector3 pos = transform.position;
            // The plate's depth is forced to -1, matching the depth AddResource gives its pieces.
            pos.z = -1;
            transform.position = pos;
            ResetPlate();
            PlateData data = (PlateData) userData;
            customerIndex = data.CustomerIndex;
            PlateShownEvent args = ReferencePool.Acquire<PlateShownEvent>();
            GameEntry.Event.Fire(this, args);
            // Cleared before IsGolden is read so the glow-swap state starts fresh for each burger.
            addedGlowMat = false;
            IsGolden = data.IsGolden;
            // Until this callback runs, releaseParticle stays null and PlayReleaseEffect does
            // nothing.
            GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("P_Release_Plate"),
                new LoadAssetCallbacks(delegate (string assetName, System.Object asset, float duration, System.Object userData)
                {
                    GameObject prefab = asset as GameObject;
                    releaseParticle = GameObject.Instantiate(prefab, transform);
                    releaseParticle.transform.localPosition = new Vector3(0, 0, 0);
                })
            );

            DOTweenAnimation anim = GetComponent<DOTweenAnimation>();
            if (anim != null)
            {
                anim.DORestartById("Burger_Make");
            }
        }

        /// <summary>
        /// 做完惠堡往外流动的特效
        /// </summary>
        public void PlayReleaseEffect()
        {
            if (releaseParticle != null)
            {
                ParticleSystem ps = releaseParticle.GetComponent<ParticleSystem>();
                ps.Play();
            }
        }

        /// <summary>
        /// Starts an empty stack. It does not hide the existing pieces or restore materials; OnHide
        /// does that.
        /// </summary>
        public void ResetPlate()
        {
            ChildResources = new List<HamBurgResourceBase>(10);
            flagShown = false;
            flag = null;
            resourceAddedCount = 0;
        }

        /// <summary>
        /// Returns the stack's rectangle with positions scaled by 100 so they can be compared with
        /// sprite rect sizes in pixels: x is 0, y is the vertical center, z is the plate sprite
        /// width, and w is the height. Example: a plate at y 1 with a 40 px sprite gives a bottom
        /// of 100 - 20 = 80; a top piece at y 1.3 with a 20 px sprite gives a top of 130 + 10 =
        /// 140, so w = 60 and y = 110. It needs either the flag or at least one piece.
        /// </summary>
        public Vector4 GetStackBounds()
        {
            Vector4 retVal = new Vector4();
            retVal.x = 0;

            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            float plHeight = sr.sprite.rect.height;

            float botYPos = transform.position.y * 100 - plHeight / 2;
            float topYPos;
            if (flag != null)
            {
                SpriteRenderer flagSr = flag.GetComponent<SpriteRenderer>();
                topYPos = flag.transform.position.y * 100 + flagSr.sprite.rect.height / 2;
            }
            else
            {
                SpriteRenderer topSr = ChildResources[ChildResources.Count - 1].GetComponent<SpriteRenderer>();
                topYPos = ChildResources[ChildResources.Count - 1].transform.position.y * 100 +
                          topSr.sprite.rect.height / 2;
            }

            float totalHeight = topYPos - botYPos;
            retVal.y = botYPos + totalHeight / 2;

            retVal.z = sr.sprite.rect.width;

            retVal.w = totalHeight;
            return retVal;
        }

        /// <summary>
        /// Every plate receives this event, so the ParentId filter keeps only this plate's
        /// children.
        /// </summary>
        public void OnChildShown(object sender, GameEventArgs e)
        {
            PlateChildShownArgs args = (PlateChildShownArgs) e;

            if (args.ParentId != Id)
            {
                return;
            }

            Entity entity = (Entity) sender;
            SpriteRenderer childRenderer = entity.GetComponent<SpriteRenderer>();
            entity.transform.SetParent(Cont.transform);
            childRenderer.sortingLayerName = "Default";
            // Count + 1 draws each new child, including the flag, over the ones already stacked.
            childRenderer.sortingOrder = ChildResources.Count + 1;

            if (entity is HamBurgResourceBase)
            {
                // The bottom piece always sits at 0.06, whatever the count.
                bool isBottom = entity is HamburgBottom;
                Vector3 pos = new Vector3(0, 0.06f, -1f);
                if (!isBottom)
                {
                    // Each piece sits 0.09 above the pieces already stacked, so the first piece
                    // above the bottom sits at 0.06 + 0.09 = 0.15.
                    pos.y = pos.y + ChildResources.Count * 0.09f;
                }
                // This local height inside Cont replaces the world spawn position that AddResource
                // estimated with 0.05 spacing.
                entity.transform.localPosition = pos;
                HamBurgResourceBase hamburgRes = (HamBurgResourceBase) entity;
                ChildResources.Add(hamburgRes);

                // HamburgTop pieces skip the making animation that other pieces restart.
                if (!(entity is HamburgTop))
                {
                    DOTweenAnimation anim = hamburgRes.GetComponent<DOTweenAnimation>();
                    anim.DORestartById("Burger_Make");
                }
            }
            else if (entity is Flag)
            {
                flag = (Flag) entity;
                if (IsGolden)
                {
                    // On golden plates the glow material is fetched once the flag has appeared, so
                    // MatLoadSuccess can cover the plate, the pieces and the flag.
                    GameEntry.Resource.LoadAsset("Assets/Game/Materials/BurgerBorder.mat", typeof(Material),
                        new LoadAssetCallbacks(MatLoadSuccess));
                }
            }
        }

        /// <summary>
        /// Type ids that finish a burger. AddResource uses this to start the flag, and OnUpdate
        /// uses it to check the current top piece.
        /// </summary>
        private bool IsBurgerTop(int typeId)
        {
            return typeId == Constant.EntityData.ButterHamburgTop || typeId == Constant.EntityData.CrackHamburgTop
                   || typeId == Constant.EntityData.CuiPiHamburgTop || typeId == Constant.EntityData.HamburgTop
                   || typeId == Constant.EntityData.WheatHamburgTop || typeId == Constant.EntityData.AdvHamburgTop1
                   || typeId == Constant.EntityData.PuddingHamburgTop || typeId == Constant.EntityData.AdvHamburgTop2
                   || typeId == Constant.EntityData.AdvHamburgTop3 || typeId == Constant.EntityData.AdvHamburgTop4
                   || typeId == Constant.EntityData.AdvHamburgTop5 || typeId == Constant.EntityData.AdvHamburgTop6
                   || typeId == Constant.EntityData.AdvHamburgTop8 || typeId == Constant.EntityData.AdvHamburgTop7
                   || typeId == Constant.EntityData.FarmerTop || typeId == Constant.EntityData.BunTop;
        }

        /// <summary>
        /// Renderer.material gives each renderer its own material instance, so the strength is
        /// written to the plate, then to each piece, then to the flag.
        /// </summary>
        private void SetGlowStrength(float s)
        {
            curGlowStrength = s;
            Material targetMat = GetComponent<Renderer>().material;
            if (targetMat != null)
            {
                targetMat.SetFloat("_GlowStrength", s);
            }

            foreach (HamBurgResourceBase childEntity in ChildResources)
            {
                targetMat = childEntity.GetComponent<Renderer>().material;
                if (targetMat != null)
                {
                    targetMat.SetFloat("_GlowStrength", s);
                }
            }

            if (flag != null)
            {
                targetMat = flag.GetComponent<Renderer>().material;
                if (targetMat != null)
                {
                    targetMat.SetFloat("_GlowStrength", s);
                }
            }
        }

        /// <summary>
        /// Each step interpolates from curGlowStrength, which SetGlowStrength has just updated, so
        /// the value eases out. Example: going from 0.05 to 0.5 over 0.5 s with 0.1 s frames gives
        /// 0.05 + 0.45 × 0.2 = 0.14, then 0.14 + 0.36 × 0.4 = 0.284. The final line makes sure it
        /// ends exactly at the target.
        /// </summary>
        private System.Collections.IEnumerator MatStrengthCo(float duration, float strength)
        {
            float time = 0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                float v = Mathf.Lerp(curGlowStrength, strength, time / duration);
                SetGlowStrength(v);
                yield return new WaitForEndOfFrame();
            }

            curGlowStrength = strength;
            SetGlowStrength(strength);
        }

        private void MatLoadSuccess(string assetName, System.Object asset, float duration, System.Object userData)
        {
            // The load may finish after the plate has been hidden; in that case nothing is
            // swapped.
            if (!isActiveAndEnabled)
            {
                return;
            }

            Material glowMat = (Material) asset;
            curGlowStrength = 0.05f;
            glowMat.SetFloat("_GlowStrength", curGlowStrength);
            Material[] mtls = GetComponent<Renderer>().materials;
            if (defaultMat == null)
            {
                defaultMat = mtls[0];
            }

            // The same loaded material replaces slot 0 on the plate, each current piece and the
            // flag. It starts at strength 0.05 and then fades to 0.5 over 0.5 s.
            mtls[0] = glowMat;
            GetComponent<Renderer>().materials = mtls;
            foreach (HamBurgResourceBase resource in ChildResources)
            {
                Material[] sMat = resource.GetComponent<Renderer>().materials;
                sMat[0] = glowMat;
                resource.GetComponent<Renderer>().materials = sMat;
            }

            if (flag != null)
            {
                mtls = flag.GetComponent<Renderer>().materials;
                mtls[0] = glowMat;
                flag.GetComponent<Renderer>().materials = mtls;
            }

            addedGlowMat = true;
            StartCoroutine(MatStrengthCo(0.5f, 0.5f));
        }

        /// <summary>
        /// The bottom piece goes to the base offset through the HamburgBottom branch of
        /// AddResource.
        /// </summary>
        private void InitHamburgBottom()
        {
            AddResource(Constant.EntityData.HamburgBottom);
        }

        /// <summary>
        /// Only raises the flag; OnUpdate does the work over the following frames.
        /// </summary>
        public void PlaySuccessEffect()
        {
            flagPlayAnim = true;
        }

        protected override void OnHide(object userData)
        {
            base.OnHide(userData);
            // Stopping the press part-way would leave Cont squashed on the reused plate, so its
            // scale is put back.
            if (pressCor != null)
            {
                StopCoroutine(pressCor);
                Cont.transform.localScale = new Vector3(1, 1, 1);
            }

            if (VipBurgerObject != null)
            {
                GameObject.Destroy(VipBurgerObject);
            }

            
            if (IsGolden)
            {
                // Runs before the children are hidden, since ResetMat walks ChildResources and the
                // flag. It does nothing unless the glow was applied.
                ResetMat();
                if (goldenParticle != null)
                {
                    GameObject.Destroy(goldenParticle);
                }
            }

            int childCount = Cont.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                GameObject go = Cont.transform.GetChild(i).gameObject;
                Entity entity = go.GetComponent<Entity>();
                // Children whose entity Id is 0 are left alone. The flag is skipped here and
                // hidden below, after checking that the entity manager still has it.
                if (entity.Id != 0)
                {
                    if (entity is Flag)
                    {
                        continue;
                    }

                    if (entity.Available)
                    {
                        GameEntry.Entity.HideEntity(entity.Id);
                    }
                }
            }

            if (flag != null)
            {
                if (GameEntry.Entity.GetEntity(flag.Id) != null)
                {
                    GameEntry.Entity.HideEntity(flag.Id);
                }
            }

            if (releaseParticle != null)
            {
                GameObject.Destroy(releaseParticle);
            }

            GameEntry.Event.Unsubscribe(PlateChildShownArgs.EventId, OnChildShown);
        }

        /// <summary>
        /// Before spawning, the world position is estimated. The bottom goes at +0.06; other pieces
        /// go at +count × 0.05 + 0.06, where the count includes the bottom. So after the bottom,
        /// the next piece spawns at 0.06 + 0.05 = 0.11. OnChildShown later sets the final height
        /// inside Cont.
        /// </summary>
        public void AddResource(int typeId)
        {
            int sId = EntityExtension.GenerateSerialId(GameEntry.Entity);
            HamburgResourceDataBase data = new HamburgResourceDataBase(sId, typeId, Id);
            if (typeId == Constant.EntityData.HamburgBottom)
            {
                data.Position = new Vector3(transform.position.x, transform.position.y + 0.06f, -1f);
            }
            else
            {
                data.Position = new Vector3(transform.position.x,
                    transform.position.y + resourceAddedCount * 0.05f + 0.06f, -1f);
            }

            data.ParentIsPlate = true;
            resourceAddedCount++;
            EntityExtension.ShowPlateHamburgRes(GameEntry.Entity, data);
            if (IsBurgerTop(typeId))
            {
                // These advanced tops clear IsGolden. That turns off the golden effect and the
                // glow load, and BurgerDoneEvent reports the burger as not golden.
                if (typeId == Constant.EntityData.AdvHamburgTop1 || typeId == Constant.EntityData.AdvHamburgTop2 || typeId == Constant.EntityData.AdvHamburgTop3 ||
                    typeId == Constant.EntityData.AdvHamburgTop4 || typeId == Constant.EntityData.AdvHamburgTop5 || typeId == Constant.EntityData.AdvHamburgTop6 ||
                    typeId == Constant.EntityData.AdvHamburgTop7 || typeId == Constant.EntityData.AdvHamburgTop8)
                {
                    IsGolden = false;
                }

                // This runs before the top piece's shown event arrives; OnUpdate waits until that
                // piece is actually last in ChildResources.
                PlaySuccessEffect();
            }
        }

        /// <summary>
        /// Puts defaultMat back on the plate, each piece and the flag, but only after a glow swap.
        /// </summary>
        public void ResetMat()
        {
            if (addedGlowMat)
            {
                GetComponent<Renderer>().material = defaultMat;
                foreach (HamBurgResourceBase res in ChildResources)
                {
                    res.GetComponent<Renderer>().material = defaultMat;
                }

                flag.GetComponent<Renderer>().material = defaultMat;
            }
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // A paused game also pauses the flag animation and the particle cleanup.
            if (Time.timeScale <= 0)
            {
                return;
            }

            if (flagPlayAnim)
            {
                HamBurgResourceBase topEntity = ChildResources[ChildResources.Count - 1];
                // Until the top piece has arrived, the last entry is the piece below it and
                // nothing is spawned. Once it arrives, the flag spawns 1 unit above the top piece
                // and aims for 1.1 × the top sprite's height above it.
                if (!flagShown && IsBurgerTop(topEntity.ResourceTypeId))
                {
                    FlagData flagData = new FlagData(EntityExtension.GenerateSerialId(GameEntry.Entity), Constant.EntityData.FlagId, Id);
                    Vector3 pos = topEntity.transform.position;
                    SpriteRenderer sprite = topEntity.GetComponent<SpriteRenderer>();
                    float topHeight = sprite.size.y;
                    flagTarget = pos + new Vector3(0, topHeight * 1.1f, 0);
                    flagData.Position = pos + new Vector3(0, 1f, 0);
                    EntityExtension.ShowFlag(GameEntry.Entity, flagData);
                    flagShown = true;
                    flagSpeed = 1f;
                }

                if (flagShown && flag != null)
                {
                    // Lerp(s, 1.5s, 0.3) = 1.15s, so the speed grows 15% per frame (1, 1.15,
                    // 1.3225 …), and each frame the flag moves elapsed × speed × 5.
                    float ds = Mathf.Lerp(flagSpeed, flagSpeed * 1.5f, 0.3f);
                    flagSpeed = ds;
                    flag.transform.position = Vector3.MoveTowards(flag.transform.position, flagTarget,
                        elapseSeconds * ds * 5f);
                    // Arrival is judged on y alone, to within 0.001. It ends the animation and
                    // starts a 0.1 s + 0.1 s press.
                    if (Math.Abs(flag.transform.position.y - flagTarget.y) <= 0.001)
                    {
                        flagPlayAnim = false;
                        pressCor = StartCoroutine(PressCo(0.1f, 0.1f));
                        if (IsGolden)
                        {
                            GameEntry.Resource.LoadAsset(AssetUtility.GetEffectAssets("P_Burger_Perfect"),
                                new LoadAssetCallbacks(delegate(string assetName, System.Object asset, float duration, System.Object userData)
                                {
                                    GameObject prefab = asset as GameObject;
                                    if (flag != null)
                                    {
                                        GameObject effect = GameObject.Instantiate(prefab);
                                        goldenParticle = effect;
                                        effect.transform.position = flag.transform.position;
                                        ParticleSystem ps = effect.GetComponent<ParticleSystem>();
                                        ps.Play();
                                    }
                                })
                            );
                        }
                    }
                }
            }


            // A stopped particle object is destroyed and its field cleared, so the check stops
            // after that.
            if (perParticle != null)
            {
                if (perParticle.GetComponent<ParticleSystem>().isStopped)
                {
                    GameObject.Destroy(perParticle);
                    perParticle = null;
                }
            }

            if (sucParticle != null)
            {
                if (sucParticle.GetComponent<ParticleSystem>().isStopped)
                {
                    GameObject.Destroy(sucParticle);
                    sucParticle = null;
                }
            }
        }

        /// <summary>
        /// Squashes Cont's height to 0.8 over d1 and back to 1 over d2, setting the exact value
        /// between phases. Only then is the burger reported, so Burger must already be set.
        /// </summary>
        private System.Collections.IEnumerator PressCo(float d1, float d2)
        {
            float time = 0f;
            while (time < d1)
            {
                time += Time.deltaTime;
                float v = Mathf.Lerp(1f, 0.8f, time / d1);
                Cont.transform.localScale = new Vector3(1, v, 1);
                yield return new WaitForEndOfFrame();
            }

            Cont.transform.localScale = new Vector3(1, 0.8f, 1);
            time = 0f;
            while (time < d2)
            {
                time += Time.deltaTime;
                float v = Mathf.Lerp(0.8f, 1f, time / d2);
                Cont.transform.localScale = new Vector3(1, v, 1);
                yield return new WaitForEndOfFrame();
            }

            Cont.transform.localScale = new Vector3(1, 1, 1);
            
            BurgerDoneEvent args = ReferencePool.Acquire<BurgerDoneEvent>();
            args.DRBurger = Burger;
            args.IsGolden = IsGolden;
            GameEntry.Event.Fire(this, args);

            // Outside challenge mode, advanced burgers count toward their own type from
            // _SuperBurgerTypes, keyed by Burger.Id. Other burgers count as golden or ordinary,
            // according to IsGolden.
            if (!Global.InChallenge)
            {
                if (Burger.IsAdvBurger == 1)
                {
                    AchievementInstance.Instance._AddAchievementCount(AchievementInstance.Instance._SuperBurgerTypes[Burger.Id], 1);
                }
                else
                {
                    if (IsGolden)
                    {
                        AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalGoldBurgerCount, 1);
                    }
                    else
                    {
                        AchievementInstance.Instance._AddAchievementCount(AchievementType.TotalBurgerCount, 1);
                    }
                }
            }
        }
    }
}
