using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CheckExeIsRunning.Tests
{
    // One class: both tests look at the machine's process list.
    public class ProgramTests
    {
        [Fact]
        public void PathWithMtStartsTheNewHostOnce() => RunTwice("HostMT", "VeldelixHost.exe", "Veldelix Host.exe");

        [Fact]
        public void PathWithoutMtStartsTheOldHostOnce() => RunTwice("Host", "Veldelix Host.exe", "VeldelixHost.exe");

        // Runs the built tool twice under mono from a fresh folder that holds it and the stand-in hosts.
        private static void RunTwice(string folder, string host, string otherHost)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "../../../../../");
            // Hex digits only, so that no "mt" enters the path by chance.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), folder);
            string log = Path.Combine(dir, "log");
            Directory.CreateDirectory(log);
            foreach (string from in new[] { "src/bin/Debug/net48", "stubs/VeldelixHost/bin/Debug/net10.0" })
                foreach (string file in Directory.GetFiles(Path.Combine(root, from)))
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            try
            {
                for (int run = 0; run < 2; run++)
                {
                    var start = new ProcessStartInfo("mono", "CheckExeIsRunning.exe") { WorkingDirectory = dir, RedirectStandardOutput = true };
                    start.Environment["MONO_IOMAP"] = "all";
                    start.Environment["MONO_EVENTLOG_TYPE"] = "local:" + log;
                    using Process tool = Process.Start(start);
                    // The started host keeps the tool's stdout open: read one line, then wait with a timeout.
                    Assert.Equal("path:" + dir, tool.StandardOutput.ReadLine());
                    Assert.True(tool.WaitForExit(20000));
                    Assert.Equal(0, tool.ExitCode);
                    Assert.Single(Process.GetProcessesByName(host));
                    Assert.Empty(Process.GetProcessesByName(otherHost));
                }
                string[] entries = Directory.GetFiles(Path.Combine(log, "Application"));
                Assert.Equal(2, entries.Length);
                Assert.All(entries, entry => Assert.Contains("Checking Restart App", File.ReadAllText(entry)));
            }
            finally
            {
                foreach (Process started in Process.GetProcessesByName(host))
                    started.Kill();
            }
        }
    }
}
