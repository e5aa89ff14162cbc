/*
 * Runs the built helper tools under Mono and checks their exit codes. One tool runs a child under
 * an output timeout and passes on the child's code; the other ends processes by name.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Libraries
{
    public class ProcessToolTests
    {
        static string Here => Path.GetDirectoryName(typeof(ProcessToolTests).Assembly.Location);

        /// <summary>
        /// RunMono reads the tool's whole output before waiting, so a full output pipe cannot block
        /// the tool. It then asserts the tool exits within waitMs and returns its exit code.
        /// </summary>
        static int RunMono(string exe, string args, int waitMs = 30000)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Here, exe) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(waitMs));
                return p.ExitCode;
            }
        }

        [Fact]
        public void SaveRunPassesOnTheChildsExitCodeAfterItsOutputEnds()
        {
            // The child prints, closes its output and exits with 3 a second later; under the 5000
            // ms limit the tool must wait for that exit and return 3.
            Assert.Equal(3, RunMono("PPSaveRun.exe", "/bin/sh \"-c 'echo one; echo two; exec >&-; sleep 1; exit 3'\" 5000"));
        }

        [Fact]
        public void SaveRunKillsAChildThatStopsPrinting()
        {
            var code = RunMono("PPSaveRun.exe", "/bin/sh \"-c 'echo start; sleep 30'\" 1000");
            // The child stays silent longer than 1000 ms and is killed with code -999. Unix keeps
            // only the low 8 bits of an exit code, so -999 & 0xff = 25 is what gets compared.
            Assert.Equal(-999 & 0xff, code & 0xff);
        }

        [Fact]
        public void SaveRunWithoutAProgramFails()
        {
            // With no program given, -1 is expected, which is seen as 255.
            Assert.Equal(-1 & 0xff, RunMono("PPSaveRun.exe", "") & 0xff);
        }

        [Fact]
        public void KillProcessEndsProcessesOfThatName()
        {
            // The name includes this process's id so that no other process shares it.
            var name = "ppkt" + Process.GetCurrentProcess().Id;
            var copy = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", copy, true);
            using (var victim = Process.Start(new ProcessStartInfo(copy, "60") { UseShellExecute = false }))
            {
                RunMono("PPKillProcess.exe", name + " 1");
                // The copy of sleep, told to run 60 s, must end within 5 s.
                Assert.True(victim.WaitForExit(5000));
            }
            File.Delete(copy);
        }
    }
}
