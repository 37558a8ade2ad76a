using GameFramework;
using UnityEngine;

namespace BurgerIdle
{
    /// <summary>
    /// Flag put on top of a finished burger. It shows the current scene's flag sprite and hands
    /// itself to its plate.
    /// </summary>
    public class Flag : Entity
    {
        protected override void OnShow(object userData)
        {
            base.OnShow(userData);
            FlagData data = (FlagData)userData;
            ItemResourceHelper.SharedInstance().LoadFlagRes(sp =>
            {
                GetComponent<SpriteRenderer>().sprite = sp;
            });
            // The plate whose Id equals ParentId adopts the flag.
            PlateChildShownArgs args = ReferencePool.Acquire<PlateChildShownArgs>();
            args.ParentId = data.ParentId;
            GameEntry.Event.Fire(this, args);
        }
    }
}
