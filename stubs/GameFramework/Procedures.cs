// A replacement of the Game Framework: the procedure state machine and the procedure component.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameFramework.Fsm
{
    public interface IFsm<T> where T : class
    {
        bool HasData(string name);
        TData GetData<TData>(string name) where TData : Variable;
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
        protected virtual void OnInit(IFsm<IProcedureManager> procedureOwner) { }
        protected virtual void OnEnter(IFsm<IProcedureManager> procedureOwner) { }
        protected virtual void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds) { }
        protected virtual void OnLeave(IFsm<IProcedureManager> procedureOwner, bool isShutdown) { }
        protected virtual void OnDestroy(IFsm<IProcedureManager> procedureOwner) { }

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

        internal void InternalInit(IFsm<IProcedureManager> owner) => OnInit(owner);
        internal void InternalEnter(IFsm<IProcedureManager> owner) => OnEnter(owner);
        internal void InternalUpdate(IFsm<IProcedureManager> owner, float elapseSeconds, float realElapseSeconds) => OnUpdate(owner, elapseSeconds, realElapseSeconds);
        internal void InternalLeave(IFsm<IProcedureManager> owner, bool isShutdown) => OnLeave(owner, isShutdown);
        internal void InternalDestroy(IFsm<IProcedureManager> owner) => OnDestroy(owner);
    }

    /// <summary>The procedure machine: its states are the procedures, and it keeps the named data they share.</summary>
    internal sealed class ProcedureFsm : IFsm<IProcedureManager>, IProcedureManager
    {
        private readonly Dictionary<Type, ProcedureBase> m_Procedures = new Dictionary<Type, ProcedureBase>();
        private readonly Dictionary<string, Variable> m_Data = new Dictionary<string, Variable>();

        public ProcedureFsm(IEnumerable<ProcedureBase> procedures)
        {
            foreach (ProcedureBase procedure in procedures)
            {
                m_Procedures.Add(procedure.GetType(), procedure);
            }
            foreach (ProcedureBase procedure in m_Procedures.Values)
            {
                procedure.InternalInit(this);
            }
        }

        public ProcedureBase CurrentProcedure { get; private set; }

        public float CurrentProcedureTime { get; private set; }

        public bool HasData(string name) => m_Data.ContainsKey(name);

        public TData GetData<TData>(string name) where TData : Variable
        {
            return m_Data.TryGetValue(name, out Variable data) ? (TData)data : null;
        }

        public void SetData<TData>(string name, TData data) where TData : Variable
        {
            m_Data[name] = data;
        }

        public void Start(Type procedureType)
        {
            if (CurrentProcedure != null)
            {
                throw new GameFrameworkException("Procedure machine is already running.");
            }
            CurrentProcedure = GetProcedure(procedureType);
            CurrentProcedureTime = 0f;
            CurrentProcedure.InternalEnter(this);
        }

        public void ChangeState(Type procedureType)
        {
            ProcedureBase next = GetProcedure(procedureType);
            CurrentProcedure.InternalLeave(this, false);
            CurrentProcedureTime = 0f;
            CurrentProcedure = next;
            next.InternalEnter(this);
        }

        public void Update(float elapseSeconds, float realElapseSeconds)
        {
            if (CurrentProcedure == null)
            {
                return;
            }
            CurrentProcedureTime += elapseSeconds;
            CurrentProcedure.InternalUpdate(this, elapseSeconds, realElapseSeconds);
        }

        public void Shutdown()
        {
            if (CurrentProcedure != null)
            {
                CurrentProcedure.InternalLeave(this, true);
                CurrentProcedure = null;
            }
            foreach (ProcedureBase procedure in m_Procedures.Values)
            {
                procedure.InternalDestroy(this);
            }
            m_Procedures.Clear();
            m_Data.Clear();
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
    using GameFramework;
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

        public float CurrentProcedureTime => m_Fsm == null ? 0f : m_Fsm.CurrentProcedureTime;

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
