using System;
using System.Windows;

namespace SOLRIREN
{
    /// <summary>
    /// Runs work on the application's UI thread from the background tasks of the login panel and
    /// the alerter.
    /// </summary>
    public static class CApplicationExtensions
    {
        /// <summary>
        /// Runs the action at once when called on the UI thread, otherwise waits until the UI
        /// thread has run it.
        /// </summary>
        public static void ExecOnUiThread(this Application application, Action action)
        {
            if (application.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                application.Dispatcher.Invoke(action);
            }
        }
    }
}
