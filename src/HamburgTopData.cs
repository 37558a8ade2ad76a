/*
 * Bun top data, which adds no fields to HamburgResourceDataBase and passes all three ids through.
 */
namespace BurgerIdle
{
    public class HamburgTopData : HamburgResourceDataBase
    {
        public HamburgTopData(int entityId, int typeid,int parentId) : base(entityId, typeid,parentId)
        {
        }
    }
}
