/*
 * Handles the menu state of the procedure state machine. StartGame only raises a flag, and the
 * next OnUpdate moves the machine to ProcedureChangeScene. While the state is active it listens
 * for successful UI form opens, and the handler casts the args and returns early unless their
 * UserData is this procedure.
 */
using GameFramework.DataTable;
using GameFramework.Event;
using UnityGameFramework.Runtime;
using GameFramework.Fsm;
using GameFramework.Procedure;
using System;
using GameFramework.ObjectPool;
using UnityEngine;
using LitJson;
using GameFramework.Localization;
using GameFramework;

namespace BurgerIdle
{
    public class ProcedureMenu : ProcedureBase
    {
        /// <summary>
        /// Set by StartGame and read each update.
        /// </summary>
        private bool m_StartGame = false;

        public ProcedureMenu()
        {
        }


        public void StartGame()
        {
            m_StartGame = true;
            
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);
            GameEntry.Event.Subscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
            // Cleared on entry, so a request left from an earlier visit does not leave the menu at
            // once.
            m_StartGame = false;
        }

        protected override void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown)
        {
            base.OnLeave(procedureOwner, isShutdown);
            GameEntry.Event.Unsubscribe(OpenUIFormSuccessEventArgs.EventId, OnOpenUIFormSuccess);
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);
            // The state change happens on the first update after StartGame, not inside StartGame
            // itself.
            if (m_StartGame)
            {
                ChangeState<ProcedureChangeScene>(procedureOwner);
                return;
            }
        }


        private void OnOpenUIFormSuccess(object sender, GameEventArgs e)
        {
            OpenUIFormSuccessEventArgs ne = (OpenUIFormSuccessEventArgs)e;
            if (ne.UserData != this)
            {
                return;
            }
        }
    }
}
