using DG.Tweening;
using GameFramework.Event;
using UnityEngine;
using UnityEngine.UI;

namespace BurgerIdle
{
    /// <summary>
    /// A UGuiForm that adds nothing to the base opening.
    /// </summary>
    public class PxLayoutForm : UGuiForm
    {
        private bool offsetChanged = false;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
        }
    }
}
