/*
 * Abstract base for objects driven by an outside update loop. Subclasses must implement Update and
 * may override the no-op ResidentUpdate. Dispose only sets the disposed flag here, so subclasses
 * that hold resources override it and call base.
 */
using System;

// ============================================================================
// ActiveObject pattern.
// (see also: ActiveObjectArbiter, ActiveObjectStack, ActiveObjectFirewall).
//

namespace Libs.Util.Threading.ActiveObjects {

    //-------------------------------------------------
    public abstract class ActiveObject : IActiveObject, IDisposable {
        bool m_bIsDisposed;
        bool m_bIsResident;

        //-------------------------------------------------
        public bool IsDisposed {
            get { return m_bIsDisposed; }
        }
        //-------------------------------------------------
        public bool IsResident {
            get { return m_bIsResident; }
            // Public setter: callers and subclasses can both change it. ActiveObjectArbiter sets
            // it to true in its constructors.
            set { m_bIsResident = value; }
        }

        //-------------------------------------------------
        public abstract void Update( object control );

        //-------------------------------------------------
        public virtual void ResidentUpdate( object control ) { }

        //-------------------------------------------------
        public virtual void Dispose() {
            m_bIsDisposed = true;
        }

        //-------------------------------------------------
        ~ActiveObject() {
            // The finalizer calls the virtual Dispose, so a subclass override also runs at
            // finalization for objects that were never disposed explicitly.
            Dispose();
        }
    }
}
