/*
 * Categories of tasks, numbered from one, so zero is not a defined category.
 */
namespace BurgerIdle
{
    public enum TaskType
    {
        PlayerLevelTask = 1,    //玩家等级任务
        FunctionLevelTask,      //功能等级任务
        BurgerLevelTask,        //汉堡等级任务
        SpecialTask,            //特殊任务
    }
}
