using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.Jobs
{
    public class JobServiceStartTests
    {
        [Fact]
        public void StartsAsAConsoleProgramAndAnswersItsClients()
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(JobServiceFixture.Here, "WSJobService.exe") + "\" --console")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(psi))
            {
                try
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("WSJobService is running"))
                    {
                    }
                    Assert.NotNull(line);
                    Assert.True(new WSJobClient.WSJobClient().Alive());
                }
                finally
                {
                    process.Kill();
                }
            }
        }
    }
}
