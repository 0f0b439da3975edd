/*
 * Starts the player program as its own dotnet process for each Run call, with the given input
 * lines on standard input, and returns what it printed. Its environment points it at a fresh
 * temporary data folder and at the repository's data directory. One instance can run the player
 * several times, so saves written in one run are still there in the next, until Dispose removes
 * the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Game.Tests
{
    /// <summary>
    /// Runs the player program (player/) as a user does, with input lines on standard input and a
    /// data folder of the test's own, and gives back what it printed.
    /// </summary>
    public sealed class PlayerRun : IDisposable
    {
        /// <summary>
        /// The Guid's N format gives 32 hex digits without hyphens, so each instance gets a folder
        /// of its own.
        /// </summary>
        public readonly string PersistentDataPath =
            Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public PlayerRun()
        {
            Directory.CreateDirectory(PersistentDataPath);
        }

        public string Run(params string[] lines)
        {
            string player = Path.Combine(AppContext.BaseDirectory, "Player.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{player}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["GAME_PERSISTENT_DATA_PATH"] = PersistentDataPath;
            start.Environment["GAME_DATA_DIR"] = DataDirectory();
            start.Environment["GAME_RANDOM_SEED"] = "1";

            using Process process = Process.Start(start);
            // Both output streams are drained asynchronously before any input is written, so a
            // full pipe buffer cannot stall the player while the test is still writing.
            var stderr = process.StandardError.ReadToEndAsync();
            var stdout = process.StandardOutput.ReadToEndAsync();
            foreach (string line in lines)
                process.StandardInput.WriteLine(line);
            // Closing standard input marks the end of the script.
            process.StandardInput.Close();
            // 180 000 ms is three minutes; past that the whole process tree is killed.
            if (!process.WaitForExit(180_000))
            {
                process.Kill(true);
                throw new TimeoutException("the player did not end: " + stdout.Result);
            }
            return stdout.Result + stderr.Result;
        }

        /// <summary>The text between the last "[screen]" and "[/screen]" of a run's output.</summary>
        public static string LastScreen(string output)
        {
            // Searching from start + 1 finds the closing tag after the last opening one. The
            // result keeps "[screen]" and drops "[/screen]", and if either tag is missing it is an
            // empty string.
            int start = output.LastIndexOf("[screen]", StringComparison.Ordinal);
            int end = output.IndexOf("[/screen]", start + 1, StringComparison.Ordinal);
            return start < 0 || end < 0 ? string.Empty : output.Substring(start, end - start);
        }

        private static string DataDirectory([CallerFilePath] string source = "")
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "data", "Settings.json")))
                dir = dir.Parent;
            // Built elsewhere (--artifacts-path): the data beside this source file.
            dir ??= new DirectoryInfo(Path.GetDirectoryName(source));
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "data", "Settings.json")))
                dir = dir.Parent;
            return Path.Combine(dir?.FullName ?? ".", "data");
        }

        public void Dispose()
        {
            if (Directory.Exists(PersistentDataPath))
                Directory.Delete(PersistentDataPath, true);
        }
    }
}
