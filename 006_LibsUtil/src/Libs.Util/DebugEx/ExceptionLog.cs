using System;

namespace Libs.Util.DebugEx
{
    public enum LogEntryType
    {
        Error=0,
        Warning=1,
        Info=2,
        Info2=3
    }
    
    public class ExceptionLog
    {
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
