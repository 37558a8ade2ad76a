namespace BurgerIdle
{
    public enum TaskConditionType
    {
        /// <summary>
        /// None is 0, so an unset or default condition means no prerequisite.
        /// </summary>
        None = 0,   //无前置任务
        Task,       //任务
        Level,       //等级
    }
}
