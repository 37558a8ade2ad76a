using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// Form with a coin and diamond bar. AddCoins and AddDiamond credit the balance at once, count
    /// the labels up to it and tell ProcedureMain, which refreshes the main form.
    /// </summary>
    public abstract class StatusFormBase : UGuiForm
    {
        /// <summary>
        /// Each label has a child Image, the icon that reward effects fly to.
        /// </summary>
        [SerializeField]
        protected Text CoinText;

        [SerializeField]
        protected Text DiamondText;

        private RectTransform m_EffectFrom;
        private RectTransform m_EffectTo;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_EffectFrom = null;
            m_EffectTo = null;
            CoinText.text = GameEntry.PersistentData.GetCoinCount().CustomString();
            DiamondText.text = GameEntry.PersistentData.GetDiamondCount().ToString();
        }

        /// <summary>
        /// Sets where the next reward effect starts and which icon it flies to.
        /// </summary>
        protected void SetEffectPosition(RectTransform from, RectTransform to)
        {
            m_EffectFrom = from;
            m_EffectTo = to;
        }

        /// <summary>
        /// Credits the coins; the reward effect flies and the label counts up to the new balance.
        /// </summary>
        protected void AddCoins(BigInteger diff, bool playEffect)
        {
            BigInteger orgCoin = GameEntry.PersistentData.GetCoinCount();
            GameEntry.PersistentData.SetCoinCount(orgCoin + diff);
            if (diff > 0)
            {
                PlaySound(Constant.Sound.GotCoin);
            }

            PlayEffect();
            StartCoroutine(AddCoinsCo(0.5f, orgCoin, diff));
            FireCommonEvent(CommonEventType.CoinsSpent);
        }

        protected void AddDiamond(int diff)
        {
            int orgDiamond = GameEntry.PersistentData.GetDiamondCount();
            GameEntry.PersistentData.SetDiamondCount(orgDiamond + diff);
            if (diff > 0)
            {
                PlaySound(Constant.Sound.GotDiamond);
            }

            PlayEffect();
            StartCoroutine(AddDiamondCo(0.5f, orgDiamond, diff));
            FireCommonEvent(CommonEventType.DiamondChanged);
        }

        /// <summary>
        /// Plays the form's reward particles from the reward icon towards the balance icon set by
        /// SetEffectPosition. Forms without particles, or without a position set, skip it.
        /// </summary>
        private void PlayEffect()
        {
            ParticleSystem effect = GetComponentInChildren<ParticleSystem>(true);
            if (effect == null || m_EffectFrom == null || m_EffectTo == null)
            {
                return;
            }

            effect.transform.position = m_EffectFrom.position;
            effect.Play();
            StartCoroutine(MoveEffectCo(effect.transform, m_EffectTo.position, 0.5f));
        }

        private IEnumerator MoveEffectCo(Transform effect, Vector3 target, float duration)
        {
            float time = 0f;
            Vector3 start = effect.position;
            while (time < duration)
            {
                time += Time.deltaTime;
                effect.position = Vector3.Lerp(start, target, time / duration);
                yield return new WaitForEndOfFrame();
            }
            effect.position = target;
        }

        private IEnumerator AddCoinsCo(float duration, BigInteger orgCoin, BigInteger diff)
        {
            float time = 0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                // Whole percent steps keep the BigInteger math in integers.
                int ratio = (int)(Mathf.Clamp01(time / duration) * 100);
                CoinText.text = (orgCoin + diff * ratio / 100).CustomString();
                yield return new WaitForEndOfFrame();
            }
            CoinText.text = (orgCoin + diff).CustomString();
        }

        private IEnumerator AddDiamondCo(float duration, int orgDiamond, int diff)
        {
            float time = 0f;
            while (time < duration)
            {
                time += Time.deltaTime;
                DiamondText.text = (orgDiamond + (int)(diff * Mathf.Clamp01(time / duration))).ToString();
                yield return new WaitForEndOfFrame();
            }
            DiamondText.text = (orgDiamond + diff).ToString();
        }
    }
}
