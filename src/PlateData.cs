/*
 * Plate entity data. The parent entity and golden flag are fixed at construction, while the
 * customer index and VIP flag are set afterwards.
 */
namespace BurgerIdle
{
    public class PlateData : EntityData
    {
        public PlateData(int entityId, int typeId, int parentEntityId,bool isGolden) : base(entityId, typeId)
        {
            ParentEntityId = parentEntityId;
            IsGolden = isGolden;
        }

        public int ParentEntityId { get; private set; }
        public int CustomerIndex { get; set; }
        public bool IsGolden { get; private set; }
        public bool IsVip { get; set; }
    }
}
