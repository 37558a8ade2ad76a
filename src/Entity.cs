using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Base of the game's entities. On every show it places the entity from its EntityData, so a
    /// subclass that moves it further must do so after base.OnShow.
    /// </summary>
    public abstract class Entity : EntityLogic
    {
        public int Id => Entity.Id;

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);
            EntityData data = userData as EntityData;
            if (data == null)
            {
                return;
            }

            // Customers and bosses keep the position their seat gives them.
            if (!data.UseNativePosition)
            {
                transform.position = data.Position;
                transform.rotation = data.Rotation;
            }
            transform.localScale = data.Scale;
        }
    }
}
