using System;
using System.Diagnostics;

namespace Licenses.OfflineClient.Uninstall
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            foreach (var arg in args)
            {
                string[] parts = arg.Split(new[] { '=' }, 2);
                // Only the text before the first '=' is compared, case-insensitively;
                // parts[1] holds all the text after it, later '=' included. A /u with no '=' is
                // ignored.
                if (parts[0].ToLower() == "/u" && parts.Length == 2)
                {
                    string package = parts[1];
                    string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);

                    var p = new Process();
                    // msiexec is taken from the system folder rather than searched for on the
                    // PATH.
                    p.StartInfo.FileName = systemFolder + @"\msiexec.exe";
                    // An argument list, so a package path with spaces reaches msiexec whole.
                    p.StartInfo.ArgumentList.Add("/i");
                    p.StartInfo.ArgumentList.Add(package);
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // The process is not awaited, so Main can return while msiexec is still
                    // running.
                    p.Start();
                }
            }
        }
    }
}
