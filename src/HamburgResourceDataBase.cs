/*
 * Base data for ingredient and bun entities. It records the parent entity, whether that parent is
 * a plate, and the LineConveyor involved.
 */
using UnityEngine;

namespace BurgerIdle
{
    public class HamburgResourceDataBase:EntityData
    {
        public HamburgResourceDataBase(int entityId, int typeId,int parentId) : base(entityId, typeId)
        {
            ParentEntityId = parentId;
            // Scale is read from ResolutionAdapter at construction, stretching each item by the
            // screen's horizontal and vertical factors while keeping depth at 1.
            Scale = new Vector3(ResolutionAdapter.HorizontalScale, ResolutionAdapter.VerticalScale,1f);
        }

        public bool ParentIsPlate { get; set; }
        public int ParentEntityId { get; set; }
        
        public LineConveyor Conveyor { get; set; }
    }
}
