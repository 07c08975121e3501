/*
 * Defines the exception types of the shadow layer, all of them deriving from ShadowException and
 * adding no members.
 */
using System;

namespace Libs.Services.Net.Exception
{
    public class ShadowException : System.Exception
    {

        public ShadowException()
            : base()
        {
        }

    }
    
    /// <summary>
    /// This means there is buggy client behaviour
    /// </summary>
    public class ShadowNetException : ShadowException
    {
        public ShadowNetException()
            : base()
        {
        }
    }

    public class ShadowClassStateUpdate : ShadowException
    {
        /// <summary>
        /// The length and index arguments are accepted but neither stored nor passed to the base
        /// exception, so they do not appear in its message.
        /// </summary>
        public ShadowClassStateUpdate(int maxLength, int receivedIdx, int receivedLength)
        {
        }
    }

    public class ShadowObjectStateUpdate : ShadowException
    {
        public ShadowObjectStateUpdate()
        {
        }

        public ShadowObjectStateUpdate(int maxLength, int receivedLength)
        {
        }
    }
}
