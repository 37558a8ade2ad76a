/*
 * Background entity data. Conveyor speed is fixed at construction, while the StartChallenge flag
 * can be changed afterwards.
 */
namespace BurgerIdle
{
    public class GameBackgroundData : EntityData
    {
        public GameBackgroundData(int entityId,int typeId,float deskConveyorSpeed) : base(entityId,typeId)
        {
            ConveyorSpeed = deskConveyorSpeed;
        }

        public float ConveyorSpeed { get; private set; }
        public bool StartChallenge { get; set; }
    }
}
