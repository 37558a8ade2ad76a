namespace BurgerIdle
{
    public class CustomerData : EntityData
    {
        public CustomerData(int entityId,int typeId,int parentId, bool isVip, int drCustomerId, int seat) : base(entityId, typeId)
        {
            ParentId = parentId;
            IsVip = isVip;
            DRCustomerId = drCustomerId;
            SeatIndex = seat;
        }

        public int ParentId { get; private set; }
        public bool IsVip { get; private set; }
        public int DRCustomerId { get; private set; }
        public int SeatIndex { get; private set; }
        /// <summary>
        /// The only settable member here; it stays null until a caller assigns a challenge task.
        /// </summary>
        public DRChallengeTask ChallengeTask { get; set; }
    }
}
