// ============================================================================
// The Guide class provides some methods and properties to work with the
// sign-in user interface, Xbox LIVE Terms of Use promotion, and other helpful tasks.
// http://msdn.microsoft.com/en-us/library/microsoft.xna.framework.gamerservices.guide_members.aspx
using System;
using Libs.Util.DebugEx;

namespace Libs.Util.Xna {
    /// <summary>
    /// Guide access wrapped so that GamerServices failures return a fixed value instead of
    /// throwing.
    /// </summary>
    public class GuideEx {
        /// <summary>
        /// Gets whether the system is considered "in trial mode" and should be restricted to the trial level of game behavior.
        /// </summary>
        public static bool IsTrialMode {
            get { try { return Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode; }
                catch(Exception e) { ExceptionLog.Add( LogEntryType.Warning, e );
                    // Unknown state counts as trial, so failure falls back to the restricted
                    // behaviour.
                    return true;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the system is artificially considered "in trial mode".
        /// </summary>
        public static bool SimulateTrialMode {
            // A failed read returns true without logging.
            get { try { return Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode; }
                catch(Exception)
                { return true; }
            }
            set {
                 // A failed write is logged and ignored. Later reads may then differ from the
                 // value set.
                 try { Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = value;
                 }
                 catch(Exception e) { ExceptionLog.Add( LogEntryType.Warning, e ); }
            }
        }

        /// <summary>
        /// Gets whether the Guide user interface is open.
        /// </summary>
        public static bool IsVisible {
            get { try { return Microsoft.Xna.Framework.GamerServices.Guide.IsVisible; }
                catch(Exception e) { ExceptionLog.Add( LogEntryType.Warning, e );
                    // Unknown state counts as not visible, so callers keep running their own
                    // input.
                    return false;
                }
            }
        }
    }
}
