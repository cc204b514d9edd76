using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PeakCasino.Tests
{
    /// <summary>
    /// The host program run as a child process, for tests that need a second player: the engine
    /// stand-in is one static world per process, so each player of a shared room is its own host
    /// (`dotnet Host.dll --name NICK --serve PORT` or `--join PORT`) in its own working folder. The
    /// test writes commands to its standard input and reads its standard output; Dispose ends it.
    /// </summary>
    internal sealed class HostProcess : IDisposable
    {
        private readonly Process _process;
        private readonly string _folder;
        private readonly List<string> _lines = new List<string>();

        public HostProcess(string nickName, params string[] arguments) : this(nickName, null, arguments)
        {
        }

        /// <summary>The host with this text as the plug-in's config file in its working folder, as a
        /// user who edited it before starting (e.g. "[Tables]\nBettingSeconds = 5").</summary>
        public static HostProcess WithConfig(string nickName, string config, params string[] arguments)
            => new HostProcess(nickName, config, arguments);

        private HostProcess(string nickName, string config, string[] arguments)
        {
            _folder = Path.Combine(Path.GetTempPath(), "peakcasino-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            if (config != null)
            {
                Directory.CreateDirectory(Path.Combine(_folder, "BepInEx", "config"));
                File.WriteAllText(Path.Combine(_folder, "BepInEx", "config", "com.evvivo.peakcasino.cfg"), config);
            }
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = _folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            start.ArgumentList.Add("--name");
            start.ArgumentList.Add(nickName);
            foreach (string argument in arguments) start.ArgumentList.Add(argument);
            _process = new Process { StartInfo = start };
            _process.OutputDataReceived += (_, e) => Add(e.Data);
            _process.ErrorDataReceived += (_, e) => Add(e.Data);
            _process.Start();
            _process.StandardInput.AutoFlush = true;
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on right now.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Everything the host printed so far.</summary>
        public string Output
        {
            get { lock (_lines) return string.Join("\n", _lines); }
        }

        /// <summary>Number of lines printed so far (a mark for WaitFor).</summary>
        public int Count
        {
            get { lock (_lines) return _lines.Count; }
        }

        private void Add(string line)
        {
            if (line == null) return;
            lock (_lines)
            {
                _lines.Add(line);
                Monitor.PulseAll(_lines);
            }
        }

        public void Send(string command) => _process.StandardInput.WriteLine(command);

        /// <summary>The first line from the mark on that matches; fails the test with the output when
        /// none comes in time.</summary>
        public string WaitFor(Func<string, bool> match, int from = 0, double seconds = 10)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (_lines)
            {
                for (int i = from; ; i++)
                {
                    while (i >= _lines.Count)
                    {
                        TimeSpan left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || _process.HasExited && i >= _lines.Count)
                            throw new TimeoutException("The host printed nothing that matches. Its output:\n" + string.Join("\n", _lines));
                        Monitor.Wait(_lines, left);
                    }
                    if (match(_lines[i])) return _lines[i];
                }
            }
        }

        /// <summary>Runs a command that lists (players, texts, find, items, gui, sounds) and returns its
        /// indented lines, trimmed: those right after the command's echo, until another line comes or
        /// the output has been quiet for a moment.</summary>
        public string[] Ask(string command, double seconds = 10)
        {
            int mark = Count;
            Send(command);
            string echo = "> " + command.Trim();
            WaitFor(l => l == echo, mark, seconds);
            var listed = new List<string>();
            lock (_lines)
            {
                int i = _lines.FindIndex(mark, l => l == echo) + 1;
                while (true)
                {
                    while (i >= _lines.Count)
                        if (!Monitor.Wait(_lines, 300)) return listed.ToArray();
                    if (!_lines[i].StartsWith("  ", StringComparison.Ordinal)) return listed.ToArray();
                    listed.Add(_lines[i++].Trim());
                }
            }
        }

        /// <summary>Asks the host to quit, and ends it with its children if it does not within a few seconds.</summary>
        public void Dispose()
        {
            try
            {
                if (!_process.HasExited) Send("quit");
            }
            catch (IOException)
            {
            }
            if (!_process.WaitForExit(3000)) _process.Kill(entireProcessTree: true);
            _process.WaitForExit();
            _process.Dispose();
            try { Directory.Delete(_folder, true); }
            catch (IOException) { }
        }
    }
}
