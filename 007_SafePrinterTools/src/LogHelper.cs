/*
 * Thin static wrapper over log4net. Each level method fetches a named logger through GetLogger and
 * writes the message to it. GetLogger caches loggers in a shared dictionary guarded by a single
 * lock. Errors go to the "ErrorAppender" logger, and info, debug and warnings each go to their own
 * named logger.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace SafePrinter.Tools
{
    public class LogHelper
    {
        /// <summary>
        /// Shared by every caller. GetLogger reads and adds entries only while holding _islock, so
        /// a name is added only once even under concurrent calls.
        /// </summary>
        public static Dictionary<string, ILog> LogDic = new Dictionary<string, ILog>();
        private static object _islock = new object();

        /// <summary>
        /// Loggers are looked up and created once per name under the lock. If the lookup fails,
        /// for example on a null name, the "Default" logger is returned instead.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            ILog result;
            try
            {
                lock (_islock)
                {
                    if (!LogDic.ContainsKey(name))
                    {
                        LogDic.Add(name, LogManager.GetLogger(name));
                    }
                    result = LogDic[name];
                }
            }
            catch
            {
                result = LogManager.GetLogger("Default");
            }
            return result;
        }

        /// <summary>
        /// Writes separate entries for the message, up to two levels of inner exception messages,
        /// the source and the stack trace. A third nested inner exception is not logged.
        /// </summary>
        public static void Error(Exception ex)
        {
            ILog log = LogHelper.GetLogger("ErrorAppender");
            log.Error("ERROR Message:" + ex.Message);

            if (ex.InnerException != null)
            {
                log.Error("ERROR InnerException:" + ex.InnerException.Message);
                if (ex.InnerException.InnerException != null)
                {
                    log.Error("ERROR InnerException:" + ex.InnerException.InnerException.Message);
                }
            }

            log.Error("ERROR Source:" + ex.Source);
            log.Error("ERROR StackTrace:" + ex.StackTrace);
        }

        public static void Error(String msg)
        {
            ILog log = LogHelper.GetLogger("ErrorAppender");
            log.Error(msg);
        }

        public static void Info(String msg)
        {
            ILog log = LogHelper.GetLogger("InfoAppender");
            log.Info(msg);
        }

        public static void Debug(string msg)
        {
            ILog log = LogHelper.GetLogger("DebugAppender");
            log.Debug(msg);
        }

        public static void Warn(string msg)
        {
            ILog log = LogHelper.GetLogger("WarnAppender");
            log.Warn(msg);
        }
    }
}
