/*
 * Entity data for a bun bottom. It adds nothing to EntityData beyond the two ids.
 */
namespace BurgerIdle
{
    public class HamburgBottomData : EntityData
    {
        public HamburgBottomData(int entityId, int typeId) : base(entityId,typeId)
        {
        }

    }
}
