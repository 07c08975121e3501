/*
 * Abstract base for active objects that run inside an IActiveObjectStack. The untyped Update and
 * ResidentUpdate calls are cast to the stack type and forwarded to protected overrides, but only
 * until Dispose has set the disposed flag.
 */
using System;

namespace Libs.Util.Threading.ActiveObjects
{
    public abstract class ActiveStackObject: IActiveObject, IDisposable
    {

        #region IActiveObject Members

        public bool IsDisposed
        {
            get { return m_bIsDisposed; }
        }

        public bool IsResident
        {
            get
            {
                return m_bIsResident;
            }

            set
            {
                m_bIsResident = value;
            }
        }

        public void Update(object control)
        {
            if (!m_bIsDisposed)
            {
                // Throws InvalidCastException if control is not an IActiveObjectStack; the stack
                // passes itself here.
                Update((IActiveObjectStack)control);
            }
        }

        public void ResidentUpdate(object control)
        {
            if (!m_bIsDisposed)
            {
                ResidentUpdate((IActiveObjectStack)control);
            }
        }


        #endregion

        #region IDisposable Members


        public virtual void Dispose()
        {
            m_bIsDisposed = true;
        }

        #endregion

        protected abstract void Update(IActiveObjectStack stack);

        protected virtual void ResidentUpdate(IActiveObjectStack stack)
        {
        }

        ~ActiveStackObject()
        {
            // Runs the virtual Dispose when an undisposed instance is collected, so overrides also
            // run from the finalizer.
            Dispose();
        }

        bool m_bIsDisposed;
        bool m_bIsResident;
    }
}
