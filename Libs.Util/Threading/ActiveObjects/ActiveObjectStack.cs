using System;
using System.Collections.Generic;
using System.Linq;

namespace Libs.Util.Threading.ActiveObjects
{
    #region IActiveObjectStack
    /// <summary>
    /// <para>
    /// Provides access to a stack-based type of Active Object processing system. 
    /// Any activeobject being updated or requested for an update through this interface will have a certain lifetime.
    /// An object lifetime will get extended forever if a new Active Object is Push()'ed by an already existing Active Object.
    /// Once the extended lifetime of an Active Object is full filled it will get closed automatically by the stack system.
    /// A couple of methods in here are marked as to-be result-oriented methods, which are the only
    /// methods typically being used, to control the lifetimes of Active Objects without the danger of running into
    /// concurrency issues.
    /// </para>
    /// </summary> 
    public partial interface IActiveObjectStack : IActiveObject, IDisposable
    {
        /// <summary>
        /// Returns true if this stack does not contain any Active Objects.
        /// </summary>
        bool IsEmpty { get;}

        /// <summary>
        /// Returns true if the stack contains a certain Active Object, otherwise false.
        /// </summary>
        /// <param name="obj">The Active Object to test.</param>
        bool Contains(IActiveObject obj);

        /// <summary>
        /// <para>
        /// Closes all Active Objects that are currently held by this stack.
        /// This is a result-oriented method.
        /// </para>
        /// </summary>
        void SecureClear();

        /// <summary>
        /// <para>
        /// Pushes an Active Object into the stack, which requests the update cycles to take place 
        /// while the object is in the stack. The <see cref="obj"/> object will be held by this
        /// stack system until its extended lifetime is full filled.
        /// It is highly suggested that only the currently running Active Object pushes/adds 
        /// other Active Objects with this method.
        /// This is an result-oriented method.
        /// </para>
        /// </summary>
        /// <param name="obj">The Active Object to add.</param>
        void SecurePush(IActiveObject obj, DOnAOResult onResult);

        /// <summary>
        /// <para>
        /// Closes the specified Active Object against its running state. The result of that object will
        /// be of the provided <see cref="result"/> parameter. Completion of the object should also 
        /// be flagged as true with the <see cref="bCompleted"/> parameter.
        /// This is an result-oriented method.
        /// </para>
        /// </summary>
        /// <param name="obj">The result-oriented Active Object to close.</param>
        /// <param name="bCompleted">The result completion flag of that Active Object.</param>
        /// <param name="result">The result object of that Active Object.</param>
        void Close(IActiveObject obj, bool bCompleted, object result);

        /// <summary>
        /// <para>
        /// Closes the Active Object specified by <see cref="obj"/> and all objects that
        /// are marked as to-be-running after that specified. Each closed Active Object
        /// handles their result based on the <see cref="result"/> and <see cref="bCompleted"/> parameter given.
        /// This is an result-oriented method.
        /// </para>
        /// </summary>
        /// <param name="obj">The result-oriented Active Object to push everything back to.</param>
        /// <param name="bCompleted">The result completion flag of that Active Object.</param>
        /// <param name="result">The result object of all Active Objects that are about to be closed.</param>
        void CloseAll(IActiveObject obj, bool bCompleted, object result);
        
        /// <summary>
        /// Calls all Active Objects of the stack in a secure 
        /// way.This is a resident method.
        /// </summary>
        void ResidentUpdate(object control);
        
        /// <summary>
        /// Calls only the top-level Active Objects of the stack.
        /// </summary>
        void Update();

    }

    #endregion

    /// <summary>
    /// Holds firewalled objects in push order. Only the topmost Running entry gets Update, while
    /// every valid resident entry gets ResidentUpdate. Closed entries are disposed and dropped
    /// during ResidentUpdate.
    /// </summary>
    internal class ActiveObjectStack: ActiveObject, IActiveObjectStack
    {
        bool m_bFirewallEnabled;
        List<ActiveObjectFirewall> m_objectStack;
        /// <summary>
        /// Push and Close act only while this flag is set, which happens inside Update,
        /// ResidentUpdate, SecurePush and SecureClear. Calls made at other times are silently
        /// ignored.
        /// </summary>
        bool m_bIsSecure;

        public ActiveObjectStack(bool bFirewallEnabled)
        {
            m_bFirewallEnabled = bFirewallEnabled;
            m_objectStack = new List<ActiveObjectFirewall>();
        }

        public ActiveObjectStack(bool bFirewallEnabled, int defaultCapacity)
        {
            m_bFirewallEnabled = bFirewallEnabled;
            // A capacity of one or less falls back to the default list capacity.
            if (defaultCapacity > 1)
            {
                m_objectStack = new List<ActiveObjectFirewall>(defaultCapacity);
            }
            else
            {
                m_objectStack = new List<ActiveObjectFirewall>();
            }            
        }

        public override void Update(object control)
        {
            // The previous value is restored rather than cleared, so a nested secure call made
            // from inside an object's update does not end the outer secure section early.
            bool bPrevSecure = m_bIsSecure;
            m_bIsSecure = true;
            UpdateTopObject();
            m_bIsSecure = bPrevSecure;
        }

        public override void ResidentUpdate(object control)
        {
            bool bPrevSecure = m_bIsSecure;
            m_bIsSecure = true;
            // Residents run before cleanup, so objects closed during this pass are disposed and
            // get their callbacks in the same pass.
            UpdateResidents();
            RemoveDisposedObjects();
            m_bIsSecure = bPrevSecure;
        }

        public override void Dispose()
        {
            // Skips clearing when already disposed, for example when the finalizer runs after an
            // explicit Dispose.
            if (!IsDisposed)
            {
                SecureClear();
            }
            base.Dispose();
        }

        /// <summary>
        /// The top object updates first, then residents run and closed entries are removed.
        /// </summary>
        public void Update()
        {
            Update(null);
            ResidentUpdate(null);
        }

        public bool IsEmpty
        {
            get
            {
                return m_objectStack.Count < 1;
            }
        }

        public bool Contains(IActiveObject obj)
        {
            for (int idxObject = 0; idxObject < m_objectStack.Count; idxObject++)
            {
                if (m_objectStack[idxObject].IsObject(obj))
                {
                    return true;
                }
            }

            return false;
        }

        public void SecureClear()
        {
            bool bPrevSecure = m_bIsSecure;
            m_bIsSecure = true;
            for (int i=0; i<m_objectStack.Count;i++)
            {
                // Close only marks the entry. The following RemoveDisposedObjects disposes it and
                // fires its result callback.
                Close(m_objectStack[i]);
            }
            RemoveDisposedObjects();
            m_bIsSecure = bPrevSecure;
        }

        public void SecurePush(IActiveObject obj, DOnAOResult onResult)
        {
            bool bPrevSecure = m_bIsSecure;
            m_bIsSecure = true;
            Push(obj, onResult);
            m_bIsSecure = bPrevSecure;
        }


        private void UpdateTopObject()
        {
            // The topmost Running entry is the only one updated.
            ActiveObjectFirewall obj = FindTopObject(AOStatus.Running);
            if (obj != null)
            {
                obj.Update(this);
                // A crash cascades upward: every entry pushed after the crashed one is
                // crash-closed too.
                if (obj.Status == AOStatus.CrashClosed)
                {
                    int idxObj = IndexOf(obj);
                    if (idxObj >= 0)
                    {
                        idxObj++;
                        for (; idxObj < m_objectStack.Count; idxObj++)
                        {
                            m_objectStack[idxObj].Status = AOStatus.CrashClosed;
                        }
                    }
                }
            }
            else
            {
                // With nothing running, the topmost suspended entry is started, but it gets its
                // first Update only on the next call.
                MarkTopSuspendedObjectAsRunning();
            }
        }

        private void UpdateResidents()
        {
            // Once one entry crashes, every entry above it is crash-closed without receiving its
            // resident update.
            bool bCrashed = false;
            for (int idxObj = 0; idxObj < m_objectStack.Count; idxObj++)
            {
                ActiveObjectFirewall obj = m_objectStack[idxObj];
                if(!bCrashed)
                {
                    if (obj.IsValidState && obj.IsResident)
                    {
                        obj.ResidentUpdate(this);
                    }
                    if(obj.Status == AOStatus.CrashClosed)
                    {
                        bCrashed = true;
                    }

                }
                else
                {
                    obj.Status = AOStatus.CrashClosed;
                }
            }
        }

        public void Push(IActiveObject obj, DOnAOResult onResult)
        {
            if (m_bIsSecure)
            {
                // The new wrapper starts Suspended. The steps below hand Running to it, so pushing
                // B onto [A Running] leaves A Suspended and B Running.
                m_objectStack.Add(new ActiveObjectFirewall(m_bFirewallEnabled, obj as IActiveObject, onResult));

                // Suspend current active
                ActiveObjectFirewall objActive = FindTopObject(AOStatus.Running);
                if (objActive != null)
                {
                    objActive.Status = AOStatus.Suspended;
                }

                // Activate top most
                objActive = FindTopObject(AOStatus.Suspended);
                if (objActive != null)
                {
                    objActive.Status = AOStatus.Running;
                }
            }
        }

        public void Close(IActiveObject obj, bool bCompleted)
        {
            Close(obj, bCompleted, null);
        }

        public void Close(IActiveObject obj, bool bCompleted, object result)
        {
            // Only marks the entry and records the result. Disposal and the callback happen at the
            // next RemoveDisposedObjects. The search runs from the top, so if obj was pushed more
            // than once, the newest entry is closed.
            if (m_bIsSecure)
            {
                ActiveObjectFirewall ao = FindObject(obj);
                if (ao != null)
                {
                    ao.Status = AOStatus.Closed;
                    ao.SetResult(bCompleted, result);
                }
            }            
        }

        public void CloseAll(IActiveObject obj, bool bCompleted)
        {
            CloseAll(obj,bCompleted,null);
        }

        public void CloseAll(IActiveObject obj, bool bCompleted, object result)
        {
            // Entries above the first occurrence of obj are closed with the same completion flag
            // and result.
            int idxObj = IndexOf(obj);
            if (idxObj >= 0)
            {
                Close(obj, bCompleted, result);

                idxObj++;
                for (; idxObj < m_objectStack.Count; idxObj++)
                {
                    m_objectStack[idxObj].Status = AOStatus.Closed;
                    m_objectStack[idxObj].SetResult(bCompleted, result);
                }
            }
        }

        private void Close(ActiveObjectFirewall obj)
        {
            if (obj != null)
            {
                obj.Status = AOStatus.Closed;
            }
        }

        private void RemoveDisposedObjects()
        {
            // The walk runs backwards so RemoveAt does not shift entries still to be visited.
            for (int idxObj = m_objectStack.Count; (--idxObj) >= 0; )
            {
                ActiveObjectFirewall aoCore = m_objectStack[idxObj];
                switch (aoCore.Status)
                {
                    case AOStatus.Closed:
                    case AOStatus.CrashClosed:
                        // Disposing the wrapper fires the result callback before the entry leaves
                        // the stack. Entries that are already Disposed are just dropped.
                        aoCore.Dispose();
                        m_objectStack.RemoveAt(idxObj);
                        break;

                    case AOStatus.Disposed:
                        m_objectStack.RemoveAt(idxObj);
                        break;
                }
            }
        }

        private void MarkTopSuspendedObjectAsRunning()
        {
            ActiveObjectFirewall objActive = FindTopObject(AOStatus.Suspended);
            if (objActive != null)
            {
                objActive.Status = AOStatus.Running;
            }
        }

        private ActiveObjectFirewall FindTopObject(AOStatus status)
        {
            for (int idxObj = m_objectStack.Count; (--idxObj) >= 0; )
            {
                ActiveObjectFirewall ao = m_objectStack[idxObj];
                if (ao.Status == status)
                {
                    return ao;
                }
            }
            return null;
        }

        private ActiveObjectFirewall FindObject(IActiveObject obj)
        {
            for (int idxObj = m_objectStack.Count; (--idxObj) >= 0; )
            {
                ActiveObjectFirewall ao = m_objectStack[idxObj];
                if (ao.IsObject(obj))
                {
                    return ao;
                }
            }
            return null;
        }

        private int IndexOf(IActiveObject obj)
        {            
            for (int idxObj = 0; idxObj < m_objectStack.Count; idxObj++)
            {
                ActiveObjectFirewall ao = m_objectStack[idxObj];
                if (ao.IsObject(obj))
                {
                    return idxObj;
                }
            }

            return -1;
        }
        
        private int IndexOf(ActiveObjectFirewall obj)
        {
            for (int idxObj = 0; idxObj < m_objectStack.Count; idxObj++)
            {

                if (obj == m_objectStack[idxObj])
                {
                    return idxObj;
                }
            }

            return -1;
        }

        /// <summary>
        /// Counts Running entries, to check that at most one is running.
        /// </summary>
        private int DebugCountRunningObjects()
        {
            int iCount = 0;
            for (int idxObj = 0; idxObj < m_objectStack.Count; idxObj++)
            {
                if (m_objectStack[idxObj].Status == AOStatus.Running)
                {
                    iCount++;
                }
            }

            return iCount;
        }

    }
}
