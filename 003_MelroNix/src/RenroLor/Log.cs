/*
 * Defines numbered log levels and a static WriteLog that hands the level, code, text and format
 * arguments to the myRenroLor singleton.
 */
using System.Security.Cryptography;

namespace RenroLor
{
    public class Log
    {

        #region Log levels
        public enum LogLevel
        {
            Info = 0,
            Warning = 10,
            Error = 20,
            CriticalError = 30,
            System = 99
        }
        #endregion

        public static void WriteLog(Log.LogLevel level, string code, string log, params object[] args)
        {
            myRenroLor.GetInstance().LogWrite(level, code, log, args);
        }
    }
}
