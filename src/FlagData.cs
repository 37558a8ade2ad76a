/*
 * Entity data for a flag, adding only the parent entity's id, which is fixed at construction.
 */
namespace BurgerIdle
{
    public class FlagData : EntityData
    {
        public FlagData(int entityId, int typeId, int parentId) : base(entityId, typeId)
        {
            ParentId = parentId;
        }

        public int ParentId { get; private set; }
    }
}
