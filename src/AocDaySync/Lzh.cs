/*
 * Wraps the external lha32.exe tool to extract or build LZH archives, running it as a child
 * process with its output redirected. Both directions wait at most 30 seconds and kill the process
 * on timeout. A failed start, a timeout or a nonzero exit code becomes an LzhException. Compress
 * works from the instance's list filled by AddFile, while Decompress is static and takes the names
 * to extract.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Aoc;

namespace AocDaySync
{
    public class Lzh {
        private List<string> files = new List<string>();
        public void AddFile(string file){ files.Add(file); }
        public static void Decompress(string lzh, string[] files ) {
            // Uses the archive path's directory as the tool's working directory.
            string dir = Path.GetDirectoryName(lzh);
            Lzh.Decompress(lzh, dir, files);
        }
        public static void Decompress(string lzh, string targetDir, string[] files) {
            using (Process p = new Process()) {
                string args = string.Format("e /nxmc \"{0}\" {1}", lzh, QuoteArgs(files));
                p.StartInfo.FileName = "lha32.exe";
                p.StartInfo.WorkingDirectory = targetDir;
                p.StartInfo.UseShellExecute = false;  // To disable the command shell
                p.StartInfo.Arguments = args;
                p.StartInfo.RedirectStandardOutput = true; 
                p.StartInfo.RedirectStandardError = true;
                try { p.Start(); } catch (Exception){ throw new LzhException(); }
                // the output is read and dropped, so a full pipe never blocks lha32
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();

                if (!p.WaitForExit(30000))      // wait for 30s for lha32 to exit
                {
                    p.Kill();
                    throw new LzhException("Timeout");
                }
                if (p.ExitCode != 0) {
                    throw new LzhException();
                }
            }

        }
        public void Compress( string lzh) {
            using (Process p = new Process()) {
                // No working directory is set here, so relative names resolve against this
                // process's current directory.
                string str = string.Format("a  \"{0}\" {1}", lzh, QuoteArgs(files));
                p.StartInfo.FileName = "lha32.exe";
                p.StartInfo.UseShellExecute = false;  // To disable the command shell
                p.StartInfo.Arguments = str;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                try { p.Start(); }
                catch (Exception) { throw new LzhException(); }
                // the output is read and dropped, so a full pipe never blocks lha32
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();

                if (! p.WaitForExit(30000))      // wait for 30s for lha32 to exit
                {
                    p.Kill();
                    throw new LzhException("Timeout");
                }
                if (p.ExitCode != 0)
                {
                    throw new LzhException();
                }
            }
        }
        private static string QuoteArgs(IEnumerable<string> args) {
            // Drops null or empty names, strips embedded double quotes and wraps each remaining
            // name in quotes, e.g. a.txt, an empty name and my file give "a.txt" "my file".
            return string.Join(" ", args.Where(a => !string.IsNullOrEmpty(a)).Select(a => "\"" + a.Replace("\"", "") + "\""));
        }
     }
    public class LzhException : Exception {
        public LzhException() : base() { }
        public LzhException(string message) : base(message) { }
    }
}
