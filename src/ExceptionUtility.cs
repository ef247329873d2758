/*
 * Logs exceptions to a text file. LogException builds one entry from the local time, the given
 * source and the exception's type, message and stack trace, then appends it to ErrorLog.txt in
 * App_Data, creating the folder first when needed.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace Membersystem
{
    public static class ExceptionUtility
    {
        private static readonly object Lock = new object();

        /// <summary>
        /// Appends the exception to App_Data/ErrorLog.txt in the application's folder.
        /// </summary>
        public static void LogException(Exception exc, string source)
        {
            // ApplicationPhysicalPath is null outside a hosted site, as when the controller runs
            // in the test process, so the log then lands under the AppDomain base directory.
            var folder = Path.Combine(HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            var entry = "********** " + DateTime.Now + " **********" + Environment.NewLine +
                        "Source: " + source + Environment.NewLine +
                        "Exception Type: " + exc.GetType().FullName + Environment.NewLine +
                        "Exception: " + exc.Message + Environment.NewLine +
                        "Stack Trace: " + exc.StackTrace + Environment.NewLine;
            // One process-wide lock, so concurrent callers in this process append whole entries
            // one after another.
            lock (Lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "ErrorLog.txt"), entry);
            }
        }
    }
}
