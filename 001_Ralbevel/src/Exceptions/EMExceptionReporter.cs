using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace Ralbevel.Exceptions
{
    /// <summary>
    /// Shows the user what went wrong and traces the whole exception.
    /// </summary>
    public class EMExceptionReporter
    {
        /// <summary>
        /// The exception may be null, when what was thrown was no Exception.
        /// </summary>
        public EMExceptionReporter(Exception exception)
        {
            string message = exception != null ? exception.Message : "Unknown error";
            Trace.WriteLine(exception != null ? exception.ToString() : message, "Ralbevel.Exceptions.EMExceptionReporter");
            MessageBox.Show(message, Assembly.GetEntryAssembly().GetName().Name, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
