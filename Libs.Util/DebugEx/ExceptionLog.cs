/*
 * Defines the log entry categories and the static ExceptionLog.Add overloads, which take a
 * category, an exception and, in the second form, a text comment.
 */
using System;

namespace Libs.Util.DebugEx
{
    /// <summary>
    /// Values are fixed explicitly from 0 to 12, so casting an entry to int gives a stable number
    /// that does not depend on declaration order.
    /// </summary>
    public enum LogEntryType
    {
        Error=0,
        Warning=1,
        Info=2,
        Info2=3,
        Crash=4,
        Exception=5,
        ErrRecover=6,
        InterestingException=7,
        UnhandledWarning=8,
        STORAGE_ERROR=9,
        Debug=10,
        Nothing=11,
        MIN=12
    }
    
    public class ExceptionLog
    {
        /// <summary>
        /// Dev and PlayerIndexEx call these from catch blocks, passing the caught exception along
        /// with Info or Error.
        /// </summary>
        public static void Add(LogEntryType type, Exception exception)
        {
            switch (type)
            {
                case LogEntryType.Error: 
                    break;

                case LogEntryType.Warning: 
                    break;

                case LogEntryType.Info: 
                    break;

                case LogEntryType.Info2: 
                    break;
            }
        }

        public static void Add(LogEntryType type, Exception exception, string strComment)
        {
            switch (type)
            {
                case LogEntryType.Error:
                    break;

                case LogEntryType.Warning:
                    break;

                case LogEntryType.Info:
                    break;

                case LogEntryType.Info2:
                    break;
            }
        }

    }
}
