using System;
using System.Collections.Generic;
using System.Linq;

namespace Libs.Util.Threading.ActiveObjects
{
    #region IActiveObjectList
    /// <summary>
    /// <para>
    /// Provides access to an array-based type of Active Object processing system.
    /// In contrast to the <see cref="IActiveObjectStack"/>, new Active Objects requested to add
    /// always will be added in this case. This allows relaxed rescheduling of each Active Object.
    /// </para>
    /// </summary>
    public interface IActiveObjectList: IActiveObject, IDisposable
    {
        /// <summary>
        /// Returns true if this array does not contain any Active Objects.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// The amount of Actives Objects contained in this array.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Returns true if this array contains a certain Active Object, otherwise false.
        /// </summary>
        bool Contains(IActiveObject objector);
        
        /// <summary>
        /// <para>
        /// Closes all Active Objects that are currently held by this array.
        /// This is a result-oriented method.
        /// </para>
        /// </summary>
        void Clear();

        /// <summary>
        /// <para>
        /// Adds an Active Object to the array, which will request the update cycles to take place 
        /// while the object is stored in the array. The <see cref="obj"/> will be held by this
        /// array system until the closure is forced.
        /// This is an result-oriented method.
        /// </para>
        /// </summary>
        /// <param name="obj">The Active Object to add.</param>
        void SecureAdd(IActiveObject obj);

        /// <summary>
        /// <para>
        /// Adds an Active Object to the array, which will request the update cycles to take place 
        /// while the object is stored in the array. The <see cref="obj"/> will be held by this
        /// array system until the closure is forced.
        /// This is an resident-oriented method.
        /// This will only have effect, in result or in resident state of the stack.
        /// </para>
        /// </summary>
        /// <param name="obj">The Active Object to add.</param>
        void Add(IActiveObject obj);
        /// <summary>
        /// Like Add, but onResult receives the object's completion result once it is closed or
        /// crashes.
        /// </summary>
        void Add(IActiveObject obj, DOnAOResult onResult);

        /// <summary>
        /// <para>
        /// Closes the specified active object against the processing list.
        /// The operation will be ignored if the operation is executed in
        /// a thread-unsafe state.
        /// </para>
        /// </summary>
        /// <param name="obj">The Active Object to close within this array.</param>
        void Close(IActiveObject obj);

        /// <summary>
        /// Calls all Active Objects of the array in a secure 
        /// way.This is a resident method.
        /// </summary>
        void ResidentUpdate(object control);

        /// <summary>
        /// <para>
        /// Processes each Active Object contained in this array.
        /// </para>
        /// </summary>
        void Update();
        
    }
    #endregion

    /// <summary>
    /// Active Objects held as firewall wrappers. Add and Close only take effect while m_bIsSecure
    /// is set, that is inside Update, ResidentUpdate or SecureAdd. Outside those they are silently
    /// ignored.
    /// </summary>
    public class ActiveObjectList: ActiveObject, IActiveObjectList
    {
		bool m_bFirewallEnabled;
		List<ActiveObjectFirewall> m_list;
        bool m_bIsSecure;
		
        public ActiveObjectList(bool bFirewallEnabled)
        {
            m_bFirewallEnabled = bFirewallEnabled;
			m_list = new List<ActiveObjectFirewall>();
        }

		public ActiveObjectList(bool bFirewallEnabled, int defaultCapacity)
		{
			m_bFirewallEnabled = bFirewallEnabled;
			// A capacity of 1 or less falls back to the List default.
			if (defaultCapacity > 1)
			{
				m_list = new List<ActiveObjectFirewall>(defaultCapacity);
			}
			else
			{
				m_list = new List<ActiveObjectFirewall>();
			}
		}

        public override void Update(object control)
        {
            // The previous flag is saved and restored so that nested calls, such as SecureAdd from
            // inside an update, keep the outer state.
            bool bPrevSecure = m_bIsSecure;
            m_bIsSecure = true;
            UpdateObjects();
            m_bIsSecure = bPrevSecure;
        }

        public override void ResidentUpdate(object control)
        {
            bool bPrevSecure = m_bIsSecure;
            m_bIsSecure = true;
            // Removal happens only here, after every resident update. Objects closed during a pass
            // stay in the list, and indices stay stable until this point.
            UpdateResidents();
            RemoveDisposedObjects();
            m_bIsSecure = bPrevSecure;
        }

        public override void Dispose()
        {
            // Skips clearing when IsDisposed already reports true.
            if (!IsDisposed)
            {
                Clear();
            }
            base.Dispose();
        }

        public void Update()
        {
            // Runs the update pass first, so objects closed there are removed in the resident pass
            // that follows.
            Update(null);
            ResidentUpdate(null);
        }

        public bool IsEmpty
        {
            get
            {
				return m_list.Count < 1;
            }
        }

        public int Count
        {
            get
            {
                return m_list.Count;
            }
        }

        public bool Contains(IActiveObject obj)
        {
			for (int idxObject = 0; idxObject < m_list.Count; idxObject++)
            {
				if(m_list[idxObject].IsObject(obj))
                {
                    return true;
                }
            }

            return false;
        }

        public void Clear()
        {
			for (int i = 0; i < m_list.Count; i++)
            {
				// This resolves to the private overload, which ignores m_bIsSecure. That is why
				// Clear works outside an update.
				Close(m_list[i]);
            }
            RemoveDisposedObjects();
        }

        public void SecureAdd(IActiveObject obj)
        {
            bool bPrevSecure = m_bIsSecure;
            m_bIsSecure = true;
            Add(obj);
            m_bIsSecure = bPrevSecure;
        }

        private void UpdateObjects()
        {
            ActiveObjectFirewall obj;
			// Count is re-read on every iteration, so objects added during the pass are updated in
			// the same pass.
			for (int idxObj = 0; idxObj < m_list.Count; idxObj++)
            {
				obj = m_list[idxObj];
                // Closed, crashed or disposed entries are skipped but stay in the list until
                // RemoveDisposedObjects runs.
                if (obj.IsValidState)
                {
                    obj.Update(this);
                }
            }
        }

        private void UpdateResidents()
        {
            ActiveObjectFirewall obj;
			for (int idxObj = 0; idxObj < m_list.Count; idxObj++)
            {
				obj = m_list[idxObj];
                if(obj.IsValidState)
                {
                    obj.ResidentUpdate(this);
                }
            }
        }

        public void Add(IActiveObject obj)
        {
            if (m_bIsSecure)
            {
                Add(obj,null);
            }
        }

        public void Add(IActiveObject obj, DOnAOResult onResult)
        {
            if (m_bIsSecure)
            {
				m_list.Add(new ActiveObjectFirewall(m_bFirewallEnabled, obj, onResult));
            }
        }

        public void Close(IActiveObject obj)
        {
            if (m_bIsSecure)
            {
                ActiveObjectFirewall objFound = FindObject(obj);
                if (objFound != null)
                {
                    // Only marks the entry. Disposal and removal wait for the next ResidentUpdate
                    // or Clear.
                    objFound.Status = AOStatus.Closed;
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
			int idxObj = m_list.Count;
            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            while((--idxObj) >= 0)
            {
                ActiveObjectFirewall aoCore = m_list[idxObj];
                switch (aoCore.Status)
                {
                    case AOStatus.Closed:
                    case AOStatus.CrashClosed:
                        // The entry is disposed before removal, which delivers any pending result
                        // callback. Running entries are kept.
                        aoCore.Dispose();
                        m_list.RemoveAt(idxObj);
                        break;

                    case AOStatus.Disposed:
                        m_list.RemoveAt(idxObj);
                        break;
                }
            }
        }

        private ActiveObjectFirewall FindObject(IActiveObject obj)
        {
			int idxObj = m_list.Count;
			// Searches from the end, so if one object was added twice, the most recent entry is
			// found.
			while ((--idxObj) >= 0)
            {
				ActiveObjectFirewall ao = m_list[idxObj];
                if ((ao.IsObject(obj)))
                {
                    return ao;
                }
            }
            return null;
        }

        private int DebugCountRunningObjects()
        {
            int iCount=0;
            for (int idxIdx = 0; idxIdx < m_list.Count; idxIdx++)
            {
				// Counts only Running entries. Entries in other valid states are not counted.
				if (m_list[idxIdx].Status == AOStatus.Running)
                {
                    iCount++;
                }
            }

            return iCount;
        }

    }
}
