// Stand-in for an external verification server, a sign-in service outside the product. It serves an IVerifier
// over .NET Remoting as Verifier.exe.config says, and admits every user as a guest, so that the engine's own
// login code runs when EngineRuntime.config's IMV section holds Disabled.
using System;
using System.Runtime.Remoting;
using System.Threading;
using ElroZa.Interfaces;

namespace ElroZa.Verifier
{
	public class GuestVerifier : MarshalByRefObject, IVerifier
	{
		public UserInfo GetChatUserTicket(string username, string password, int extid, int usrcnt, bool isclosed)
		{
			UserInfo info = new UserInfo();
			info.Ticket = TicketOptions.Logon | TicketOptions.ChanW | TicketOptions.ChanV | TicketOptions.ChanP;
			if (!isclosed)
				info.Ticket |= TicketOptions.NoPending;
			return info;
		}

		static void Main()
		{
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			Console.WriteLine("Verification server running.");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
