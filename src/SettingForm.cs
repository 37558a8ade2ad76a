using GameFramework;
using GameFramework.Event;
using UnityEngine;
using UnityEngine.UI;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Settings screen: the LangItem rows, one per language the Default dictionary is shipped in,
    /// and the music and sound switches. Every choice is saved in the settings.
    /// </summary>
    public class SettingForm : UGuiForm
    {
        /// <summary>
        /// Each row is named like the Language it stands for.
        /// </summary>
        [SerializeField]
        private LangItem[] LangList;

        [SerializeField]
        private Button MusicButton;

        [SerializeField]
        private Button SoundButton;

        [SerializeField]
        private Button CloseButton;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            _SetupSwitch(MusicButton, "Music");
            _SetupSwitch(SoundButton, "Sound");
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() =>
            {
                SoundExtension.PlaySound(GameEntry.Sound, Constant.Sound.ButtonTap);
                Close();
            });
            GameEntry.Event.Subscribe(LangItemEvent.EventId, _OnLangItemEvent);
            GameEntry.Event.Subscribe(LoadDictionarySuccessEventArgs.EventId, _OnLoadDictionarySuccess);
            foreach (LangItem item in LangList)
            {
                item.SetData(item.name);
                // The row's button marks it, as the inspector wires it in the view.
                item.GetComponent<Button>().onClick.RemoveAllListeners();
                item.GetComponent<Button>().onClick.AddListener(item.OnMark);
            }
        }

        protected override void OnClose(object userData)
        {
            base.OnClose(userData);
            GameEntry.Event.Unsubscribe(LangItemEvent.EventId, _OnLangItemEvent);
            GameEntry.Event.Unsubscribe(LoadDictionarySuccessEventArgs.EventId, _OnLoadDictionarySuccess);
        }

        /// <summary>
        /// The switch's "Off" child shows while its sound group is muted.
        /// </summary>
        private void _SetupSwitch(Button button, string soundGroupName)
        {
            button.transform.Find("Off").gameObject.SetActive(GameEntry.Sound.GetSoundGroup(soundGroupName).Mute);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                bool mute = !GameEntry.Sound.GetSoundGroup(soundGroupName).Mute;
                GameEntry.Sound.GetSoundGroup(soundGroupName).Mute = mute;
                GameEntry.Setting.SetBool(Utility.Text.Format(Constant.Setting.SoundGroupMuted, soundGroupName), mute);
                GameEntry.Setting.Save();
                button.transform.Find("Off").gameObject.SetActive(mute);
            });
        }

        /// <summary>
        /// The marked row has already set the new language: the rows are set again so only it
        /// stays ticked, the choice is saved and that language's dictionary is loaded.
        /// </summary>
        private void _OnLangItemEvent(object sender, GameEventArgs e)
        {
            foreach (LangItem item in LangList)
            {
                item.SetData(item.name);
            }
            GameEntry.Setting.SetString(Constant.Setting.Language, GameEntry.Localization.Language.ToString());
            GameEntry.Setting.Save();
            GameEntry.Localization.LoadDictionary("Default", this);
        }

        private void _OnLoadDictionarySuccess(object sender, GameEventArgs e)
        {
            if (((LoadDictionarySuccessEventArgs)e).UserData != this)
            {
                return;
            }
            FireCommonEvent(CommonEventType.ChangeLanguage);
        }
    }
}
