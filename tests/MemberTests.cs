using System;
using System.IO;
using ElroZa;
using ElroZa.Interfaces;
using Xunit;

namespace ElroZa.Tests
{
	[Collection("engine")]
	public class MemberTests
	{
		/// <summary>
		/// A new member database, made by InitUserDb beside the test assembly, as the engine makes its own.
		/// </summary>
		internal static MemberService NewDatabase(bool md5)
		{
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Members.mdb"));
			MemberService.DBConnStr = null;
			MemberService.MD5Hashed = md5;
			MemberService.InitUserDb();
			Assert.NotNull(MemberService.DBConnStr);
			return new MemberService();
		}

		[Fact]
		public void MemberJobs()
		{
			MemberService ms = NewDatabase(true);
			bool ok; int ticket, level;
			ms.CreateUser("alice", "secret", 5, 2);
			ms.CreateUser("bob", "pw", 1, 1);

			Assert.True(ms.GetUser("alice", "secret", out ok, out ticket, out level));
			Assert.True(ok);
			Assert.Equal(5, ticket);
			Assert.Equal(2, level);
			Assert.True(ms.GetUser("alice", "wrong", out ok, out ticket, out level));
			Assert.False(ok);
			Assert.False(ms.GetUser("nobody", "secret", out ok, out ticket, out level));

			Exception e = Assert.Throws<Exception>(() => ms.CreateUser("alice", "x", 0, 0));
			Assert.Equal("Nick already registered.", e.Message);

			ms.UpdateUser("alice", 7, 3);
			ms.ResetPass("alice", "newpass");
			Assert.True(ms.GetUser("alice", "newpass", out ok, out ticket, out level));
			Assert.True(ok);
			Assert.Equal(7, ticket);
			Assert.Equal(3, level);
			ms.GetUser("alice", "secret", out ok, out ticket, out level);
			Assert.False(ok);

			Assert.Equal(new[] { "alice", "bob" }, ms.GetUsers(1, 10, null).Cast());
			Assert.Equal(new[] { "bob" }, ms.GetUsers(1, 10, "o").Cast());

			Assert.True(ms.UserExists("bob"));
			ms.DeleteUser("bob");
			Assert.False(ms.UserExists("bob"));
		}

		[Fact]
		public void PlainPasswords()
		{
			try
			{
				MemberService ms = NewDatabase(false);
				bool ok; int ticket, level;
				ms.CreateUser("carol", "plain", 1, 1);
				Assert.True(ms.GetUser("carol", "plain", out ok, out ticket, out level));
				Assert.True(ok);
				ms.GetUser("carol", "Plain", out ok, out ticket, out level);
				Assert.False(ok);
			}
			finally
			{
				MemberService.MD5Hashed = true;
			}
		}

		[Fact]
		public void VerifierTickets()
		{
			MemberService ms = NewDatabase(true);
			ms.CreateUser("mod", "pw", (int)(TicketOptions.Logon | TicketOptions.DoorKeeper), 3);
			ms.CreateUser("user", "pw", (int)TicketOptions.Logon, 2);
			InternalVerifier v = new InternalVerifier();

			UserInfo u = v.GetChatUserTicket("user", "pw", -1, 0, false);
			Assert.Equal(TicketOptions.Logon, u.Ticket);
			Assert.Equal(2, u.UserLevel);
			Assert.Equal(2, u.CustVal);
			Assert.Equal(3, v.GetChatUserTicket("mod", "pw", -1, 0, false).CustVal);

			u = v.GetChatUserTicket("user", "bad", -1, 0, false);
			Assert.Equal(TicketOptions.None, u.Ticket);
			Assert.Equal("Wrong password. Please try again.", u.ExtraInfo);

			u = v.GetChatUserTicket("user", "pw", -1, 150, false);
			Assert.Equal(TicketOptions.None, u.Ticket);
			Assert.Equal("Room is full. Please retry later.", u.ExtraInfo);
			Assert.Equal(TicketOptions.Logon | TicketOptions.DoorKeeper, v.GetChatUserTicket("mod", "pw", -1, 150, false).Ticket);

			TicketOptions guest = TicketOptions.Logon | TicketOptions.ChanW | TicketOptions.ChanV | TicketOptions.ChanP;
			Assert.Equal(guest | TicketOptions.NoPending, v.GetChatUserTicket("guest", "", -1, 99, false).Ticket);
			Assert.Equal(guest, v.GetChatUserTicket("guest", "", -1, 0, true).Ticket);
			u = v.GetChatUserTicket("guest", "", -1, 100, false);
			Assert.Equal(TicketOptions.None, u.Ticket);
			Assert.Equal("Specified room is too full. Please retry later.", u.ExtraInfo);
		}
	}

	internal static class Extensions
	{
		public static string[] Cast(this System.Collections.Specialized.StringCollection c)
		{
			string[] a = new string[c.Count];
			c.CopyTo(a, 0);
			return a;
		}
	}
}
