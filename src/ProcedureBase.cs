/*
 * Project base procedure adding a UseNativeDialog switch, off unless a subclass overrides it.
 */
using GameFramework.Fsm;
using GameFramework.Procedure;

namespace BurgerIdle
{
    public abstract class ProcedureBase : GameFramework.Procedure.ProcedureBase
    {
        /// <summary>
        ///     使用原生对话框
        /// </summary>
        public virtual bool UseNativeDialog
        {
            get { return false; }
        }
    }
}
