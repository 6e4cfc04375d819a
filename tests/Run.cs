using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>Starts the built programs under Mono as a user does, each in a folder of its own.</summary>
    static class Run
    {
        static readonly string TestOut = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        public static readonly string Root = Path.GetFullPath(Path.Combine(TestOut, "..", "..", "..", ".."));

        /// <summary>The build output of a numbered folder, in the configuration the tests were built in.</summary>
        public static string ProgramDir(string folder)
        {
            return Path.Combine(Root, folder, TestOut.Substring(Path.Combine(Root, "tests").Length + 1));
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pipeline-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>Runs mono exe args in workDir and returns what it printed; fails past the timeout.</summary>
        public static string Mono(string exe, string args, string workDir, string extraPath = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.WorkingDirectory = workDir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.StandardOutputEncoding = Encoding.UTF8;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            if (extraPath != null)
            {
                info.EnvironmentVariables["PATH"] = extraPath + ":" + Environment.GetEnvironmentVariable("PATH");
            }
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                bool exited = process.WaitForExit(180000);
                if (!exited)
                {
                    process.Kill();
                }
                Assert.True(exited, exe + " " + args + " did not end");
                return output.Result + error.Result;
            }
        }

        /// <summary>Runs a node script (no double quotes in it) in workDir and returns what it printed.</summary>
        public static string Node(string script, string workDir)
        {
            ProcessStartInfo info = new ProcessStartInfo("node", "-e \"" + script + "\"");
            info.WorkingDirectory = workDir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process node = Process.Start(info))
            {
                string output = node.StandardOutput.ReadToEnd().Trim();
                node.WaitForExit();
                return output;
            }
        }
    }
}
