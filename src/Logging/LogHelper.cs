/*
 * Sends every message to one log4net logger with a fixed name. Debug, information and exception
 * text are all written at Error level, told apart by a text prefix. Each method catches its own
 * exceptions, so logging never throws into the caller.
 */
using System;
using log4net;
using log4net.Config;

namespace Logging
{
    internal class LogHelper
    {
        /// <summary>
        /// All methods share this logger. It writes nowhere useful until ConfigureLogFile has
        /// loaded a log4net configuration.
        /// </summary>
        private static readonly ILog m_Log =
                            LogManager.GetLogger("ExcepctionLOG");

        public static void ConfigureLogFile()
        {
            try
            {
                // With no arguments, log4net reads its settings from the application's
                // configuration file.
                XmlConfigurator.Configure();
            }
            catch (Exception ex)
            {
                WriteException("Log.ConfigureLogFile", "QuataRen DataBase", ex);
            }
        }
        public static void WriteException(string p_Info, string p_Caption, Exception p_Ex)
        {
            try
            {
                // A blank Error entry separates one exception record from the one before it.
                LogHelper.m_Log.Error("");
                LogHelper.m_Log.Error(p_Info + " :: " + p_Caption + ": Informaton " + p_Ex.Message);
                LogHelper.m_Log.Error("Detail StackTrace :" + p_Ex.StackTrace);
            }
            catch (Exception)
            {
            }
        }
        public static void LogDebug(string p_DebugInfo)
        {
            try
            {
                // Uses Error rather than Debug, so the entry passes any level filter that lets
                // errors through.
                LogHelper.m_Log.Error("DEBUG :" + p_DebugInfo);
            }
            catch (Exception ex)
            {
                WriteException("Log.ConfigureLogFile", "LogDebug", ex);
            }
        }
        public static void LogInformation(string p_Info)
        {
            try
            {
                LogHelper.m_Log.Error("INFO :" + p_Info);
            }
            catch (Exception ex)
            {
                WriteException("Log.ConfigureLogFile", "LogInformation", ex);
            }
        }
    }
}
