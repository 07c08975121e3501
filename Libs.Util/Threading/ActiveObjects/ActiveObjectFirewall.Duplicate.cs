/*
 * Wraps one IActiveObject and forwards its members. When the firewall is enabled, every forwarded
 * call runs inside try/catch, the exception is logged, and the status moves to CrashClosed, which
 * marks the result Crashed. Status is a small state machine. Running and Suspended accept any
 * value. Closed only moves on to Disposed or CrashClosed. CrashClosed only moves on to Disposed.
 * Disposed never changes. Calls are forwarded only in Running, Suspended or Closed. Dispose
 * reports m_result through the callback and then disposes the wrapped object.
 */
using System;
using Libs.Util.DebugEx;

// A firewall for ActiveObjects which can also be inactive

// ============================================================================
// The ActiveObjectFirewall implements a fail-safe mechanism for safe composites/interleaving
// and exception handling.
//
// Partially based on these articles:
// http://www.drdobbs.com/article/print?articleId=184401625&siteSectionName=
// http://www.drdobbs.com/high-performance-computing/184403766
// http://www.artima.com/articles/pattern3.html

namespace Libs.Util.Threading.ActiveObjects {

    internal class ActiveObjectFirewall : IActiveObject, IDisposable {
        bool m_bFirewallEnabled;
        AOStatus m_status;
        IActiveObject m_object;
        DOnAOResult m_onResult;
        /// <summary>
        /// OK stands for "no outcome recorded yet", which SetResult depends on.
        /// </summary>
        AOResult m_result = new AOResult( AOCompletionStatus.OK, null );

    //-------------------------------------------------
    public ActiveObjectFirewall( bool bFirewallEnabled, IActiveObject obj, DOnAOResult onResult ) {
        m_bFirewallEnabled = bFirewallEnabled;
        m_object = obj;
        // Suspended counts as a valid state, so calls are forwarded right after construction.
        m_status = AOStatus.Suspended;
        m_onResult = onResult;
    }

    //-------------------------------------------------
    public void SetResult( bool bCompleted, object obj ) {
        // Only the first outcome sticks. SetResult(true, a) followed by SetResult(false, b) leaves
        // Done with a. After a crash the status is no longer OK, so later calls are ignored.
        if ( m_result.Status == AOCompletionStatus.OK ) {
            m_result = new AOResult( bCompleted ? AOCompletionStatus.Done : AOCompletionStatus.Cancelled, obj );
        }
    }

    //-------------------------------------------------
    public bool IsObject( IActiveObject obj ) {
        return m_object == obj;
    }

    //-------------------------------------------------
    public AOStatus Status {
        get { return m_status; }
        set {
            switch( m_status ) {
                case AOStatus.Running:
                case AOStatus.Suspended:
                    m_status = value;
                break;

                // From Closed, a request for Running or Suspended is ignored without any error.
                case AOStatus.Closed:
                    switch( value ) {
                        case AOStatus.Disposed:
                        case AOStatus.CrashClosed:
                            m_status = value;
                        break;
                    }
                break;

                case AOStatus.CrashClosed:
                    switch( value ) {
                        case AOStatus.Disposed:
                            m_status = value;
                        break;
                    }
                break;

                case AOStatus.Disposed:
                break;
            }

            // This tests the resulting state, so a crash overwrites an earlier Done or Cancelled
            // outcome with Crashed.
            if ( m_status == AOStatus.CrashClosed ) {
                m_result.Status = AOCompletionStatus.Crashed;
            }
        }
    }

    //-------------------------------------------------
    public bool IsValidState {
        // A crashed or disposed wrapper is invalid, so no further calls reach the wrapped object.
        get { return m_status == AOStatus.Running || m_status == AOStatus.Suspended || m_status == AOStatus.Closed; }
    }

    //-------------------------------------------------
    public bool IsDisposed {
        get {
            bool bIsDisposed;
            if ( IsValidState ) {
                if ( m_bFirewallEnabled ) {
                    try {
                        bIsDisposed = m_object.IsDisposed;
                    } catch ( Exception e ) {
                        // After a crash this getter returns false once. Later reads fall through
                        // to the invalid branch and return true.
                        Status = AOStatus.CrashClosed;
                        ExceptionLog.Add( LogEntryType.Error, e );
                        bIsDisposed = false;
                    }
                } else {
                    // With the firewall disabled, exceptions reach the caller and the status is
                    // left unchanged.
                    return m_object.IsDisposed;
                }
            } else {
                return m_status == AOStatus.Disposed || m_status == AOStatus.CrashClosed;
            }
            return bIsDisposed;
        }
    }

    //-------------------------------------------------
    public bool IsResident {
        get {
            bool bIsResident;
            if ( IsValidState ) {
                if ( m_bFirewallEnabled )
                {
                    try
                    {
                        bIsResident = m_object.IsResident;
                    } catch ( Exception e ) {
                        Status = AOStatus.CrashClosed;
                        ExceptionLog.Add( LogEntryType.Error, e );
                        bIsResident = false;
                    }
                } else {
                    return m_object.IsResident;
                }
            } else {
                // An invalid wrapper is never resident, so it gets no resident updates.
                return false;
            }
            return bIsResident;
        }
    }

    //-------------------------------------------------
    public void Update( object control ) {
        if ( IsValidState ) {
            if ( m_bFirewallEnabled ) {
                try {
                    m_object.Update( control );
                } catch ( Exception e ) {
                    Status = AOStatus.CrashClosed;
                    ExceptionLog.Add( LogEntryType.Error, e );
                }
            } else {
                m_object.Update( control );
            }
        }
    }

    //-------------------------------------------------
    public void ResidentUpdate( object control ) {
        if ( IsValidState ) {
            if ( m_bFirewallEnabled ) {
                try {
                    m_object.ResidentUpdate( control );
                } catch ( Exception e ) {
                    Status = AOStatus.CrashClosed;
                    ExceptionLog.Add( LogEntryType.Error, e );
                }
            } else {
                m_object.ResidentUpdate( control );
            }
        }
    }

    //-------------------------------------------------
    public void Dispose() {
        // Always moves to Disposed, because no state other than Disposed refuses that transition.
        // A Crashed result is kept.
        Status = AOStatus.Disposed;

        if ( m_onResult != null ) {
            try {
                m_onResult( m_result );
                // The callback is cleared only after it succeeds. If it throws, a second Dispose
                // calls it again.
                m_onResult = null;
            } catch ( Exception e ) {
                ExceptionLog.Add( LogEntryType.Error, e );
            }
        }

        // The wrapped object is disposed even if the callback threw.
        if ( m_bFirewallEnabled ) {
            try {
                m_object.Dispose();
            } catch ( Exception e ) {
                ExceptionLog.Add( LogEntryType.Error, e );
            }
        } else {
            m_object.Dispose();
        }
    }
    }
}
