/*
 * Acts as a watchdog that starts a host executable from this program's own directory when no
 * process of that name is running. Main writes an event log entry, chooses which of two host
 * executables to watch from whether its directory path contains "mt", and then runs the matching
 * check. Each check calls Process.Start and then exits the program when it finds no running
 * process of that name. A separate method reads stop and start messages from the Application event
 * log.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace CheckExeIsRunning
{
    class Program
    {
        static void Main(string[] args)
        {
            EventLog.WriteEntry("VeldelixHost", "Checking Restart App", EventLogEntryType.Information, 0, 0, new byte[] { 1 });
            
            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The result is true for the old host; a directory such as "C:\Apps\HostMT" lowercases
            // to contain "mt" and selects the new host instead.
            bool isOldHost = GetHostType(path);

            if (!isOldHost)
            {
                CheckNewHostIsRunning(path);
            }
            else
            {
                CheckOldHostIsRunning(path);
            }
        }
        private static void CheckNewHostIsRunning(string path)
        {
            if (!IsNewHostRunning())
            {
                Process.Start(path + @"\VeldelixHost.exe");
                Environment.Exit(0);
            }
        }
        private static void CheckOldHostIsRunning(string path)
        {
            if (!IsOldHostRunning())
            {
                // The old host must be missing on two lookups one second apart before it is
                // started, so a short gap does not trigger a second launch.
                System.Threading.Thread.Sleep(1000);
                if (!IsOldHostRunning())
                {
                    Process.Start(path + @"\Veldelix Host.exe");
                    Environment.Exit(0);
                }
            }
        }
        private static bool GetHostType(string path)
        {
            bool returnValue = true;
            Console.WriteLine("path:" + path);
            // The test is a plain substring match on the whole lowercased path, so "mt" in any
            // folder name counts.
            if (path.ToLower().Contains("mt"))
            {
                returnValue = false;
            }
            return returnValue;
        }
        private static bool IsNewHostRunning()
        {
            // GetProcessesByName matches the process name without the ".exe" extension.
            Process[] processes = Process.GetProcessesByName("VeldelixHost");
            if (processes.Length == 0)
            {
                return false;
            }
            return true;
        }
        private static bool IsOldHostRunning()
        {
            Process[] processes = Process.GetProcessesByName("Veldelix Host");
            if (processes.Length == 0)
            {
                return false;
            }
            return true;
        }
        private static bool CheckIfHostWasShutdownProperly()
        {
            EventLog applicationLog = new EventLog("Application");
            // Takes the first matching stop entry in the log's enumeration order; with no stop
            // entry the method returns false.
            var hostStopsEntry = applicationLog.Entries.Cast<EventLogEntry>()
                .Where(x => x.Source == "VeldelixHostMT" && x.Message == "VeldeLixHostMT is stopping.")
                .Select(x => new { x.MachineName, x.Site, x.Source, x.Message, x.EntryType, x.TimeGenerated })
                .FirstOrDefault();

            if (hostStopsEntry == null)
                return false;

            var hostStartsEntry = applicationLog.Entries.Cast<EventLogEntry>()
                .Where(x => x.Source == "VeldelixHostMT" && x.Message == "VeldeLixHostMT is starting.")
                .Select(x => new { x.MachineName, x.Site, x.Source, x.Message, x.EntryType, x.TimeGenerated })
                .FirstOrDefault();

            if (hostStartsEntry == null)
                return true;

            // Reports a proper shutdown when the stop entry is newer than the start entry, or when
            // no start entry exists.
            if (hostStopsEntry.TimeGenerated > hostStartsEntry.TimeGenerated)
                return true;

            return false;
        }
    }
}
