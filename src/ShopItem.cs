using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// One offer of the shop: what it gives, its price and the button that buys it.
    /// </summary>
    public class ShopItem : MonoBehaviour
    {
        [SerializeField]
        private Text NameText;

        [SerializeField]
        private Text PriceText;

        [SerializeField]
        private Button BuyButton;

        public void SetData(string name, string price, bool canBuy, UnityAction onBuy)
        {
            NameText.text = name;
            PriceText.text = price;
            BuyButton.interactable = canBuy;
            BuyButton.onClick.RemoveAllListeners();
            BuyButton.onClick.AddListener(onBuy);
        }
    }
}
