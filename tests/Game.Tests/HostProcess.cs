using System;
using System.Diagnostics;
using System.IO;

namespace Game.Tests
{
    /// <summary>
    /// Runs the host as a player does: input lines on standard input, the profile in a fresh folder.
    /// </summary>
    internal sealed class HostProcess
    {
        public HostProcess()
        {
            // A fresh folder per instance keeps runs from sharing profiles; it is not removed
            // here.
            DataPath = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
        }

        public string DataPath { get; }

        /// <summary>The HTTP proxy the game's requests go through (a setting of the machine), if any.</summary>
        public string Proxy { get; set; }

        public string Run(string script, string scene = null)
        {
            // Five levels up from tests/Game.Tests/bin/<configuration>/net10.0 is the repository
            // root; the host is taken from the same configuration.
            var host = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../host/bin",
                new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "Host.dll"));
            var start = new ProcessStartInfo("dotnet", "\"" + host + "\"" + (scene == null ? "" : " " + scene))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // Points the host's persistent data at the fresh folder.
            start.Environment["PERSISTENT_DATA_PATH"] = DataPath;
            if (Proxy != null)
                start.Environment["http_proxy"] = Proxy;
            using (var process = Process.Start(start))
            {
                // Standard error is read and dropped, so a full error pipe cannot stall the host
                // while standard output is read.
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginErrorReadLine();
                // "; " separates input lines: "a; b" is sent as "a\nb\n".
                process.StandardInput.Write(script.Replace("; ", "\n") + "\n");
                // Closing the input gives the host end of input, so it can finish.
                process.StandardInput.Close();
                // Returns only when the host closes its output; the wait after it is capped at two
                // minutes.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(120000);
                return output;
            }
        }
    }
}
