using System.Diagnostics;
using System.IO;
using Xunit;

namespace ElroZa.Tests
{
	[Collection("engine")]
	public class VerifierTests
	{
		[Fact]
		public void LoginThroughTheVerificationServer()
		{
			using (EngineHost e = new EngineHost("<IMV><Disabled /></IMV>"))
			{
				Assert.Contains("Verification server down.", e.Browser().Login("early", 0));

				string dir = Path.Combine(e.Dir, "verifier");
				EngineHost.CopyFiles(Path.Combine(EngineHost.Repo, "stubs/Verifier/bin/Debug/net48"), dir);
				string cfg = Path.Combine(dir, "Verifier.exe.config");
				File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("3866", e.VerifierPort.ToString()));
				Process verifier = Process.Start(new ProcessStartInfo("mono", Path.Combine(dir, "Verifier.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
				try
				{
					EngineHost.WaitFor(() => EngineHost.Connects(e.VerifierPort));
					Assert.Contains("var myName='guest'", e.Browser().Login("guest", 0, "", false));
				}
				finally
				{
					verifier.Kill();
				}
			}
		}
	}
}
