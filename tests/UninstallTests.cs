/*
 * Runs the built uninstall program under dotnet with four arguments and checks the lines left in a
 * log file. A stubs folder is put first on PATH so msiexec is looked up there, and MSIEXEC_LOG
 * names the file the lines are read from. The assertion expects one "/i" line per /u or /U
 * argument, taking everything after the first "=" as the path, and no line for /x.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Licenses.OfflineClient.Uninstall.Tests
{
    public class UninstallTests
    {
        [Fact]
        public void StartsMsiexecForEachUninstallArgumentOnly()
        {
            string log = Path.GetTempFileName();
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder to the nearest ancestor that holds stubs.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
                root = root.Parent;

            var start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LicensesOfflineClientUninstall.dll"));
            start.ArgumentList.Add(@"/U=C:\Licenses\a.msi");
            start.ArgumentList.Add(@"/x=C:\other.msi");
            start.ArgumentList.Add(@"/u=D:\pkgs\a=b\setup.msi");
            start.ArgumentList.Add(@"/u=C:\Program Files\Licenses\b.msi");
            start.Environment["PATH"] = Path.Combine(root.FullName, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            start.Environment["MSIEXEC_LOG"] = log;
            using (var program = Process.Start(start))
                Assert.True(program.WaitForExit(30000));

            // The program does not wait for msiexec, so its lines may come after it has ended.
            var watch = Stopwatch.StartNew();
            while (File.ReadAllLines(log).Length < 3 && watch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(100);
            // The extra wait gives a late fourth line time to appear, so the equality check would
            // catch it.
            Thread.Sleep(500);
            string[] lines = File.ReadAllLines(log);
            // Separate msiexec runs may log in any order; ordinal sorting puts C:\Licenses before
            // C:\Program Files ('L' < 'P') and the D: path last.
            Array.Sort(lines, StringComparer.Ordinal);
            File.Delete(log);

            Assert.Equal(new[] { @"[/i][C:\Licenses\a.msi]", @"[/i][C:\Program Files\Licenses\b.msi]", @"[/i][D:\pkgs\a=b\setup.msi]" }, lines);
        }
    }
}
