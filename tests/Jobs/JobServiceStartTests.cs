/*
 * Starts the built WSJobService.exe under mono in console mode and checks through the job client
 * that it answers while it runs. The shared host is stopped first and restarted in finally after
 * the process is killed, so later tests find it running again.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Jobs
{
    public class JobServiceStartTests : IClassFixture<JobServiceFixture>
    {
        private readonly JobServiceFixture _f;

        public JobServiceStartTests(JobServiceFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public void StartsAsAConsoleProgramAndAnswersItsClients()
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(JobServiceFixture.Here, "WSJobService.exe") + "\" --console")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // The tests' own host gives the port up while the program runs.
            _f.Host.Stop();
            using (var process = Process.Start(psi))
            {
                try
                {
                    string line;
                    // Reading stops at the ready line or at the end of output, where a null line
                    // means the program exited without announcing itself.
                    while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("WSJobService is running"))
                    {
                    }
                    Assert.NotNull(line);
                    Assert.True(new WSJobClient.WSJobClient().Alive());
                }
                finally
                {
                    process.Kill();
                    process.WaitForExit();
                    _f.Host.Start();
                }
            }
        }
    }
}
