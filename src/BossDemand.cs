/*
 * Shows one boss challenge's goal and progress. InitChallengeData picks which icon panel is
 * visible from the task type and zeroes the slider and text. UpdateValue then sets both from a
 * current count. InitChallengeData has to be called before UpdateValue, because UpdateValue reads
 * Task.
 */
using DG.Tweening;
using GameFramework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BurgerIdle
{
    public class BossDemand : MonoBehaviour
    {
        [SerializeField]
        private GameObject PanelBurger;
        [SerializeField]
        private GameObject PanelGolden;
        [SerializeField]
        private GameObject PanelStar2;
        [SerializeField]
        private GameObject PanelStar3;
        [SerializeField]
        private GameObject PanelStar4;
        [SerializeField]
        private GameObject PanelStar5;
        [SerializeField]
        private Slider CountSlider;
        [SerializeField]
        private Text ProgressText;
        private DRChallengeTask Task;
        private void Start()
        {
        }
        public void InitChallengeData(DRChallengeTask task)
        {
            Task = task;
            // Burger and golden-burger tasks each show their own single panel.
            if (Task.Type == ChallengeType.BurgerCount)
            {
                PanelBurger.SetActive(true);
                PanelGolden.SetActive(false);
                PanelStar2.SetActive(false);
                PanelStar3.SetActive(false);
                PanelStar4.SetActive(false);
                PanelStar5.SetActive(false);
            }
            else if (Task.Type == ChallengeType.GoldenBurgerCount)
            {
                PanelBurger.SetActive(false);
                PanelGolden.SetActive(true);
                PanelStar2.SetActive(false);
                PanelStar3.SetActive(false);
                PanelStar4.SetActive(false);
                PanelStar5.SetActive(false);
            }
            else
            {
                // For any other task type, SpecialValue picks the star panel. Values outside 2 to
                // 5 leave every panel hidden.
                PanelBurger.SetActive(false);
                PanelGolden.SetActive(false);
                PanelStar2.SetActive(Task.SpecialValue == 2);
                PanelStar3.SetActive(Task.SpecialValue == 3);
                PanelStar4.SetActive(Task.SpecialValue == 4);
                PanelStar5.SetActive(Task.SpecialValue == 5);
            }
            CountSlider.value = 0f;
            ProgressText.text = $"0/{Task.Target}";
        }
        public void UpdateValue(int curCnt)
        {
            // The 1.0f factor forces float division. For example, 3 of 10 gives 0.3 instead of the
            // integer result 0. A Unity Slider clamps values outside its range.
            CountSlider.value = 1.0f * curCnt / Task.Target;
            ProgressText.text = $"{curCnt}/{Task.Target}";
        }
        private void Update()
        {
        }
    }
}
