/*
 * Entity data for a boss. It adds the DRChallenge row and the parent entity's id, and both are
 * fixed at construction.
 */
namespace BurgerIdle
{
    public class BossData : EntityData
    {
        public BossData(int entityId,int typeId,int parentId, DRChallenge challenge) : base(entityId,typeId)
        {
            DRChallenge = challenge;
            ParentId = parentId;
        }

        public DRChallenge DRChallenge { get; private set; }
        public int ParentId { get; private set; }
    }
}
