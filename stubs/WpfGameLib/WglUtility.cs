// Replaces the maker's missing WpfGameLib library: WglUtility, written from its callers.
using System;
using CommonLib;

namespace WpfGameLib
{
    public static class WglUtility
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs aAction(aArg1) for a WPF event handler; an exception is logged and shown, never rethrown.
        /// </summary>
        public static void Arg1ExceptionLogging(Action<object> aAction, object aArg1, string aCallerName, string aDescription)
        {
            ButtonActionExceptionLogging(() => aAction(aArg1), aCallerName, aDescription);
        }

        /// <summary>
        /// Runs aAction for a WPF event handler; an exception is logged and shown, never rethrown.
        /// </summary>
        public static void ButtonActionExceptionLogging(Action aAction, string aCallerName, string aDescription)
        {
            try
            {
                aAction();
            }
            catch (Exception lEx)
            {
                logger.Error(lEx, aCallerName + ": " + aDescription + " failed");
                ResultBox.ShowError(aCallerName + ": " + aDescription + " failed: " + lEx.Message);
            }
        }
    }
}
