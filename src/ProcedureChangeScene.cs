using GameFramework.Event;
using GameFramework.Fsm;
using GameFramework.Procedure;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    /// <summary>
    /// Covers the change of scene with the loading overlay, then enters the main procedure. The
    /// main form closes the overlay (GameEntry.UnloadSplash) once it is up.
    /// </summary>
    public class ProcedureChangeScene : ProcedureBase
    {
        private bool m_LoadingFormOpened = false;

        /// <summary>
        /// ProcedureMain starts the guide and the achievements, which may start only once a run,
        /// so this procedure enters it only once.
        /// </summary>
        private bool m_MainEntered = false;

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);
            m_LoadingFormOpened = false;
            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            GameEntry.UI.OpenUIForm(UIFormId.LoadingForm, this);
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            base.OnLeave(procedureOwner, isShutdown);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);
            // The overlay is up before the main scene starts loading behind it.
            if (!m_LoadingFormOpened || m_MainEntered)
            {
                return;
            }

            m_MainEntered = true;
            ChangeState<ProcedureMain>(procedureOwner);
        }

        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            OpenUIFormSuccessEventArgs ne = (OpenUIFormSuccessEventArgs)e;
            if (ne.UserData != this)
            {
                return;
            }

            m_LoadingFormOpened = true;
        }
    }
}
