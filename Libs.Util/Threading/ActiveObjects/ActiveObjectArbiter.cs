/*
 * Arbitrates by priority over an ActiveObjectStack. RequestRun accepts an object only when the
 * stack is empty or the new priority is strictly higher than the last accepted one. Before it
 * pushes the new object, it clears the stack, so a more important request replaces the current
 * work. Update and ResidentUpdate pass straight through to the stack. The parameterless Update
 * runs both with a null control.
 */
using System;
using Microsoft.Xna.Framework;

// ============================================================================
// The ActiveObjectArbiter implements a fail-safe mechanism for safe composites/interleaving,
// exception handling and priority arbitration.

// Partially based on these articles:
// http://www.drdobbs.com/article/print?articleId=184401625&siteSectionName=
// http://www.drdobbs.com/high-performance-computing/184403766
// http://www.artima.com/articles/pattern3.html
//
namespace Libs.Util.Threading.ActiveObjects {

    public class ActiveObjectArbiter : ActiveObject {
        bool  m_bFirewallEnabled;
        /// <summary>
        /// Priority of the most recent accepted request. Cancel does not reset it, but once the
        /// stack is empty any priority is accepted again.
        /// </summary>
        AOPriority m_priority;
        ActiveObjectStack m_stack;

    //-------------------------------------------------
    public ActiveObjectArbiter( bool bFirewallEnabled ) {
        // Marks the arbiter itself as resident, so an enclosing stack treats it as resident.
        IsResident = true;
        m_bFirewallEnabled = bFirewallEnabled;
        m_stack = new ActiveObjectStack( bFirewallEnabled );
    }

    //-------------------------------------------------
    public ActiveObjectArbiter( bool bFirewallEnabled, int capacity ) {
        IsResident = true;
        m_bFirewallEnabled = bFirewallEnabled;
        m_stack = new ActiveObjectStack( bFirewallEnabled, capacity );
    }

    //-------------------------------------------------
    public bool IsEmpty {
        get { return m_stack.IsEmpty; }
    }

    //-------------------------------------------------
    // Runs the regular and the resident update of the ActiveObjects.
    public void Update() {
        // Regular pass first, then resident pass, both with a null control object.
        Update( null );
        ResidentUpdate( null );
    }

    //-------------------------------------------------
    // Updates the ActiveObjects on the stack
    public override void Update( object control ) {
        // The stack is set to null by Dispose. This guard makes updates after disposal do nothing.
        if ( m_stack != null ) {
            m_stack.Update( control );
        }
    }

    //-------------------------------------------------
    public override void ResidentUpdate( object control ) {
        if ( m_stack != null ) {
            m_stack.ResidentUpdate( control );
        }
    }

    //-------------------------------------------------
    public bool RequestRun( IActiveObject obj, AOPriority priority, DOnAOResult onResult ) {
        bool bSucceeded = false;

        if ( obj != null ) {
        // firewalled pushing!
            if ( m_stack.IsEmpty || priority > m_priority ) {
 // more important task to run so arbitrate

                if ( ! m_stack.IsEmpty ) {
                    // Clears the running work before pushing, so the new object does not
                    // interleave with the one it replaces. A request with equal or lower priority
                    // skips this block and is refused.
                    StopTransaction();
                }

                m_stack.SecurePush( obj, onResult );
                // The new priority becomes the bar that the next request must strictly exceed.
                m_priority = priority;
                bSucceeded = true;
            }
        }

        // False means either a null object or a priority that was not higher than the current one.
        return bSucceeded;
    }

    //-------------------------------------------------
    public void Cancel( IActiveObject obj ) {
        if ( obj != null ) {
            // Cancelling clears the whole stack, not just the given object, as long as that object
            // is anywhere on the stack.
            if ( m_stack.Contains( obj ) ) {
                StopTransaction();
            }
        }
    }

    //-------------------------------------------------
    void StopTransaction() {
        m_stack.SecureClear();
    }

    //-------------------------------------------------
    public override void Dispose() {
        if ( m_stack != null ) {
            // Disposes the stack before clearing the reference, then marks this object disposed
            // through the base class.
            m_stack.Dispose();
            m_stack = null;
        }
        base.Dispose();
    }
    //-------------------------------------------------
    }
}
