/*
 * A row in a language list. SetData binds the row to a Language value, shows its localized label
 * and shows the check mark only when that language is the current one. OnMark acts only while the
 * check is hidden: it shows the check, switches the app language and fires a pooled LangItemEvent.
 */
using System;
using GameFramework;
using GameFramework.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    public class LangItem : MonoBehaviour
    {
        [SerializeField]
        private Text LangText;

        [SerializeField]
        private Image ImgCheck;

        private Language mKey;

        private void Start()
        {
        }
        
        public void OnMark()
        {
            if (!ImgCheck.gameObject.activeSelf)
            {
                ImgCheck.gameObject.SetActive(true);
                GameEntry.Localization.Language = mKey;

                LangItemEvent ev = ReferencePool.Acquire<LangItemEvent>();
                GameEntry.Event.Fire(this, ev);
            }
        }

        public void SetData(string key)
        {
            // Enum.Parse throws if key does not exactly name a Language member.
            mKey = (Language)Enum.Parse(typeof(Language), key);
            
            string langKey = GameEntry.Localization.Language.ToString();
            if (langKey == key)
            {
                ImgCheck.gameObject.SetActive(true);
            }
            else
            {
                ImgCheck.gameObject.SetActive(false);
            }           
            LangText.text = LocalizeFormatHelper.GetLocalizedString(key);
        }
    }
}
