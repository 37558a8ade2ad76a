// A replacement of the Game Framework: the procedure state machine and the procedure component.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameFramework.Fsm
{
    public interface IFsm<T> where T : class
    {
        void SetData<TData>(string name, TData data) where TData : Variable;
    }
}

namespace GameFramework.Procedure
{
    using GameFramework.Fsm;

    public interface IProcedureManager
    {
    }

    /// <summary>One state of the procedure machine; the same instance is entered again each time the machine comes back to it.</summary>
    public abstract class ProcedureBase
    {
        protected virtual void OnEnter(IFsm<IProcedureManager> procedureOwner) { }
        protected virtual void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds) { }
        /// <summary>
        /// Procedures here get only OnEnter, OnUpdate and OnLeave; unlike Game Framework's
        /// FsmState, they get no OnInit when the machine is built and no OnDestroy when it shuts
        /// down.
        /// </summary>
        protected virtual void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown) { }

        /// <summary>Leaves this procedure (OnLeave) and enters the given one (OnEnter).</summary>
        protected void ChangeState<TState>(IFsm<IProcedureManager> procedureOwner) where TState : ProcedureBase
        {
            ChangeState(procedureOwner, typeof(TState));
        }

        protected void ChangeState(IFsm<IProcedureManager> procedureOwner, Type stateType)
        {
            if (!(procedureOwner is ProcedureFsm fsm))
            {
                throw new GameFrameworkException("FSM is invalid.");
            }
            fsm.ChangeState(stateType);
        }

        internal void InternalEnter(IFsm<IProcedureManager> owner) => OnEnter(owner);
        internal void InternalUpdate(IFsm<IProcedureManager> owner, float elapseSeconds, float realElapseSeconds) => OnUpdate(owner, elapseSeconds, realElapseSeconds);
        internal void InternalLeave(IFsm<IProcedureManager> owner, bool isShutdown) => OnLeave(owner, isShutdown);
    }

    /// <summary>The procedure machine: its states are the procedures.</summary>
    internal sealed class ProcedureFsm : IFsm<IProcedureManager>, IProcedureManager
    {
        private readonly Dictionary<Type, ProcedureBase> m_Procedures = new Dictionary<Type, ProcedureBase>();

        public ProcedureFsm(IEnumerable<ProcedureBase> procedures)
        {
            foreach (ProcedureBase procedure in procedures)
            {
                m_Procedures.Add(procedure.GetType(), procedure);
            }
        }

        public ProcedureBase CurrentProcedure { get; private set; }

        /// <summary>No procedure of the game reads the data back, so nothing is kept.</summary>
        public void SetData<TData>(string name, TData data) where TData : Variable
        {
        }

        public void Start(Type procedureType)
        {
            if (CurrentProcedure != null)
            {
                throw new GameFrameworkException("Procedure machine is already running.");
            }
            CurrentProcedure = GetProcedure(procedureType);
            CurrentProcedure.InternalEnter(this);
        }

        public void ChangeState(Type procedureType)
        {
            ProcedureBase next = GetProcedure(procedureType);
            CurrentProcedure.InternalLeave(this, false);
            CurrentProcedure = next;
            next.InternalEnter(this);
        }

        public void Update(float elapseSeconds, float realElapseSeconds)
        {
            if (CurrentProcedure == null)
            {
                return;
            }
            CurrentProcedure.InternalUpdate(this, elapseSeconds, realElapseSeconds);
        }

        /// <summary>
        /// Only the current procedure leaves, with isShutdown true, and the list is cleared; Game
        /// Framework's machine also destroys every state on shutdown, which nothing here does.
        /// </summary>
        public void Shutdown()
        {
            if (CurrentProcedure != null)
            {
                CurrentProcedure.InternalLeave(this, true);
                CurrentProcedure = null;
            }
            m_Procedures.Clear();
        }

        private ProcedureBase GetProcedure(Type procedureType)
        {
            if (procedureType == null || !m_Procedures.TryGetValue(procedureType, out ProcedureBase procedure))
            {
                throw new GameFrameworkException(Utility.Text.Format("Procedure '{0}' is not in the procedure list.", procedureType));
            }
            return procedure;
        }
    }
}

namespace UnityGameFramework.Runtime
{
    using GameFramework.Procedure;

    /// <summary>
    /// Creates the procedures named in AvailableProcedureTypeNames (full type names) when it starts, waits one
    /// WaitForEndOfFrame, then enters EntranceProcedureTypeName; the current procedure is updated every frame.
    /// </summary>
    public sealed class ProcedureComponent : GameFrameworkComponent
    {
        public string[] AvailableProcedureTypeNames = new string[0];
        public string EntranceProcedureTypeName;

        private ProcedureFsm m_Fsm;

        public ProcedureBase CurrentProcedure => m_Fsm?.CurrentProcedure;

        private void Start()
        {
            StartCoroutine(StartProcedures());
        }

        private IEnumerator StartProcedures()
        {
            List<ProcedureBase> procedures = new List<ProcedureBase>();
            Type entrance = null;
            foreach (string typeName in AvailableProcedureTypeNames)
            {
                Type type = FindType(typeName);
                if (type == null)
                {
                    Log.Error("Can not find procedure type '{0}'.", typeName);
                    yield break;
                }
                procedures.Add((ProcedureBase)Activator.CreateInstance(type));
                if (typeName == EntranceProcedureTypeName)
                {
                    entrance = type;
                }
            }
            if (entrance == null)
            {
                Log.Error("Entrance procedure '{0}' is not in the procedure list.", EntranceProcedureTypeName);
                yield break;
            }

            m_Fsm = new ProcedureFsm(procedures);
            yield return new WaitForEndOfFrame();
            m_Fsm.Start(entrance);
        }

        private void Update()
        {
            if (m_Fsm != null)
            {
                m_Fsm.Update(Time.deltaTime, Time.unscaledDeltaTime);
            }
        }

        private void OnDestroy()
        {
            if (m_Fsm != null)
            {
                m_Fsm.Shutdown();
                m_Fsm = null;
            }
        }

        private static Type FindType(string typeName)
        {
            Type type = Type.GetType(typeName);
            if (type != null)
            {
                return type;
            }
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
