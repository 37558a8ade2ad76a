/*
 * Shows a starter-gift purchase popup with one of two products, chosen by whether the no-ad flag
 * is set. With the flag set it offers "burger.tapper.freshgift.2" with diamond text from param row
 * 26; without it, "burger.tapper.freshgift.1" with param row 25. OnOpen plays the intro tween,
 * wires the buttons and subscribes to ProductBoughtArgs, and OnClose rewinds tweens and
 * unsubscribes. A successful purchase of either product updates the persistent flags, reports
 * statistics events through the manager, fires GiftBoughtEvent and closes with animation. A failed
 * purchase opens a tip message.
 */
using DG.Tweening;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Event;
using GameFramework.UI;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    public class FreshGift : UGuiForm
    {
        [SerializeField] Button CloseButton;

        [SerializeField] Button BuyButton;

        [SerializeField] Image PlusStaticImage;
        [SerializeField] Image NoAdStaticImage;
        [SerializeField] Text NPGiftDiamondText;

        /// <summary>
        /// Fetched from Global.SDKManager on every open; used for buying and for reporting
        /// statistics.
        /// </summary>
        NORTETECManager manager;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Looks only at components on this object, while AnimateClose searches children.
            DOTweenAnimation shadowIn = GetComponents<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_In");
            shadowIn.DOPlayById("Shadow_In");

            manager = Global.SDKManager.GetComponent<NORTETECManager>();
            // Clearing listeners first keeps handlers from stacking up when the form is reopened.
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() =>
            {
                AnimateClose();
            });

            if (GameEntry.PersistentData.NoAdFlag())
            {
                // The no-ad flag is already owned, so the images tied to it are hidden.
                PlusStaticImage.gameObject.SetActive(false);
                NoAdStaticImage.gameObject.SetActive(false);

                var dRParam = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(26);
                var dRIAP = GameEntry.DataTable.GetDataTable<DRIAP>().GetDataRow(p => p.ProductId == "burger.tapper.freshgift.2");
                // Example: a price of 4.99 shows as "$4.99", and 5 shows as "$5.00".
                BuyButton.GetComponentInChildren<Text>().text = string.Format("${0:F2}", dRIAP.Price);
                NPGiftDiamondText.text = dRParam.Value;
            }
            else
            {
                var dRIAP = GameEntry.DataTable.GetDataTable<DRIAP>().GetDataRow(p => p.ProductId == "burger.tapper.freshgift.1");
                BuyButton.GetComponentInChildren<Text>().text = string.Format("${0:F2}", dRIAP.Price);

                var dRParam = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(25);
                NPGiftDiamondText.text = dRParam.Value;
            }


            // Paired with the Unsubscribe in OnClose, so each open adds exactly one subscription.
            GameEntry.Event.Subscribe(ProductBoughtArgs.EventId, OnBoughtEvent);

            BuyButton.onClick.RemoveAllListeners();
            BuyButton.onClick.AddListener(() =>
            {
                // The flag is read again at click time, so the product bought matches the flag
                // now, not the flag when the form opened.
                var noAdFlag = GameEntry.PersistentData.NoAdFlag();
                if (noAdFlag)
                {
                    manager.BuyProduct("burger.tapper.freshgift.2");
                    // The goods label is set on the manager's IAPTry data just before SendEvent
                    // reports it.
                    manager.IAPTry.goods = "newDiamondGift";
                    manager.SendEvent(SDKStatisticsEventType.IAPTry);
                }
                else
                {
                    manager.BuyProduct("burger.tapper.freshgift.1");
                    manager.IAPTry.goods = "newGift";
                    manager.SendEvent(SDKStatisticsEventType.IAPTry);
                }
            });

        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        void OnBoughtEvent(object sender, GameEventArgs e)
        {
            var ne = (ProductBoughtArgs)e;
            if (ne.Success)
            {
                // EventData is read as JSON. Product ids other than the two gifts match no case
                // and are ignored.
                PurchaseData pd = JsonUtility.FromJson<PurchaseData>(ne.EventData);
                string productId = pd.productId;
                switch (productId)
                {
                    case "burger.tapper.freshgift.1":
                    case "burger.tapper.freshgift.2":
                        var giftArgs = ReferencePool.Acquire<GiftBoughtEvent>();
                        if (productId == "burger.tapper.freshgift.1")
                        {
                            manager.IAPSuccess.goods = "newGift";
                            // Buying the first gift grants the no-ad flag, so the next open offers
                            // the diamond-only product instead.
                            GameEntry.PersistentData.SetNoAdFlag(true);
                            giftArgs.OnlyDiamond = false;
                        }
                        else
                        {
                            manager.IAPSuccess.goods = "newDiamondGift";
                            giftArgs.OnlyDiamond = true;
                        }

                        // Set for both products, after the product-specific fields.
                        GameEntry.PersistentData.SetNewPlayerGiftFlag(true);

                        manager.SendEvent(SDKStatisticsEventType.IAPSuccess);
                        manager.NewGift.method = "login";
                        manager.SendEvent(SDKStatisticsEventType.NewGift);

                        // Listeners receive the gift event before the close animation starts.
                        GameEntry.Event.Fire(this, giftArgs);
                        AnimateClose();
                        break;
                }
            }
            else
            {
                // On failure, EventData is passed straight to the tip form as its user data.
                UIExtension.OpenUIForm(GameEntry.UI, UIFormId.TipMessageForm, ne.EventData);
            }
        }

        private void AnimateClose()
        {
            var frameOut = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Frame_Out");
            var shadowOut = GetComponentsInChildren<DOTweenAnimation>().FirstOrDefault(p => p.id == "Shadow_Out");
            // Close() is deferred until the Shadow_Out tween completes, so the form stays open
            // while the exit animation plays.
            shadowOut.tween.OnComplete(() =>
            {
                Close();
            });
            frameOut.DOPlayById("Frame_Out");
        }

        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            // Every child tween is rewound so the next open starts from its initial pose.
            var tweens = GetComponentsInChildren<DOTweenAnimation>();
            foreach (var t in tweens)
            {
                t.DORewind();
            }
            GameEntry.Event.Unsubscribe(ProductBoughtArgs.EventId, OnBoughtEvent);
        }

    }
}
