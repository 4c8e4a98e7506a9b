using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using ElroZa.Interfaces;
using Xunit;

namespace ElroZa.Tests
{
	[Collection("engine")]
	public class ChatTests
	{
		const string NoPower = @"You don\'t have required permission on this operation.";
		const string NoChannel = "Sorry, you are not allowed to send a message via this channel.";

		static void Live(params Browser[] browsers)
		{
			foreach (Browser b in browsers)
				b.WaitLive();
		}

		static void Sees(Browser b, string text)
		{
			Assert.True(b.Gets(text), text + " is not in: " + b.Received);
		}

		/// <summary>
		/// Exactly the expected browsers got the text.
		/// </summary>
		static void Only(string text, Browser[] everyone, params Browser[] expected)
		{
			for (int i = 0; i < everyone.Length; i++)
				Assert.True(Array.IndexOf(expected, everyone[i]) >= 0 == everyone[i].Received.Contains(text), text + " at browser " + i);
		}

		[Fact]
		public void FilesAndTheLoginPage()
		{
			using (EngineHost e = new EngineHost())
			{
				string plain = Path.Combine(e.Dir, "webroot", "plain.txt");
				File.WriteAllText(plain, "plain");
				File.SetLastWriteTimeUtc(plain, new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
				Browser b = e.Browser();
				string r = b.Request("GET", "/plain.txt");
				Assert.StartsWith("HTTP/1.1 200 OK", r);
				Assert.Contains("Last-modified: Fri, 02 Jan 2026 03:04:05 GMT\r\n", r);
				Assert.EndsWith("\r\n\r\nplain", r);
				Assert.StartsWith("HTTP/1.1 304", b.Request("GET", "/plain.txt", null, "If-Modified-Since: Fri, 02 Jan 2026 03:04:05 GMT\r\n"));
				Assert.StartsWith("HTTP/1.1 404", b.Request("GET", "/missing.txt"));
				// a connection that the browser resets, and one that sends nothing, are closed without harm
				using (Socket reset = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
				{
					reset.Connect("127.0.0.1", e.HttpPort);
					Thread.Sleep(300);
					reset.LingerState = new LingerOption(true, 0);
				}
				using (TcpClient idle = new TcpClient("127.0.0.1", e.HttpPort))
				{
					idle.ReceiveTimeout = 15000;
					Assert.Equal(0, idle.GetStream().Read(new byte[1], 0, 1));
				}
				string login = b.Request("GET", "/");
				Assert.Contains("<input type=radio name=roomid value=0 id=roomid0><label for=roomid0>Food & Cuisine(0)</label>", login);
				Assert.Contains(">Computer(0)</label>", login);
			}
		}

		[Fact]
		public void LoggingIn()
		{
			using (EngineHost e = new EngineHost())
			{
				e.Members.CreateUser("member", "pw", (int)(TicketOptions.Logon | TicketOptions.NoPending), 1);
				Browser a = e.Browser(), g = e.Browser(), x = e.Browser();
				a.Login("first", 0);
				string page = g.Login("guest", 0);
				Assert.Contains("Set-cookie: FlexEngineSession=", page);
				Assert.Contains("Set-cookie: ElroZa=", page);
				Assert.Contains("var myName='guest'", page);
				Sees(a, "parent.put(7,'hi','guest','',0,0,0)");
				Assert.Contains("Room: <b>Food & Cuisine</b>", g.Request("GET", "/list.shtm"));

				Assert.Contains("Nickname Too Long.", x.Login("twelve_chars", 0));
				Assert.Contains("Chatroom to enter not specified or inexists.", x.Login("nobody", -1));
				Assert.Contains("Wrong password. Please try again.", x.Login("member", 0, "bad"));
				Assert.Contains("Same nickname logged on.", x.Login("GUEST", 1));
				Assert.Contains("FlexEngineSession", x.Login("member", 0, "pw", false));
			}
		}

		[Fact]
		public void MessagesReachWhomTheyShould()
		{
			using (EngineHost e = new EngineHost())
			{
				IController c = e.Controller;
				c.AddRoom(-1, "Closed", -1, true);
				e.Members.CreateUser("caster", "pw", (int)(TicketOptions.Logon | TicketOptions.NoPending | TicketOptions.ChanS), 1);
				Browser a = e.Browser(), b = e.Browser(), cast = e.Browser(), other = e.Browser(), admin = e.Browser(), waiting = e.Browser();
				a.Login("a", 0);
				b.Login("b", 0);
				cast.Login("caster", 0, "pw");
				other.Login("other", 1);
				admin.Login("Admin", 1, "admin");
				waiting.Login("waiting", 4);
				Browser[] everyone = { a, b, cast, other, admin, waiting };
				Live(everyone);
				Sees(waiting, "Please wait for access permission.");

				a.Say("m-private", 0, "b");
				a.Say("m-room", 1);
				a.Say("m-help", 2);
				a.Say("m-denied", 4);
				admin.Say("m-global", 4);
				cast.Say("m-cast", 5);
				waiting.Say("m-waiting", 1);
				c.SendNotice(1, false, "m-notice");
				admin.Say("m-end", 5);
				for (int i = 0; i < 5; i++)
					Sees(everyone[i], "m-end");
				Only("m-private", everyone, a, b);
				Only("m-room", everyone, a, b, cast);
				Only("m-help", everyone, a, admin);
				Only("m-denied", everyone);
				Only(NoChannel, everyone, a);
				Only("m-global", everyone, a, b, cast, other, admin);
				Only("m-cast", everyone, a, b, cast);
				Only("m-waiting", everyone);
				Only(@"Your access request hasn\'t been permitted.", everyone, waiting);
				Only("parent.put(4,'m-notice'", everyone, other, admin);
				Only("m-end", everyone, a, b, cast, other, admin);

				admin.Say("//accept", 1, "waiting");
				Sees(waiting, "parent.put(8,'','Admin','waiting',1,0,0)");

				c.RegStrictly = "trap";
				c.RegPrivately = "secret";
				c.RegPublicly = "spam";
				b.Say("spam room", 1);
				b.Say("spam private", 0, "a");
				b.Say("secret room", 1);
				other.Say("a trap", 1);
				other.Say("after trap", 1);
				admin.Say("f-end", 5);
				foreach (Browser x in everyone)
					Sees(x, "f-end");
				Only("spam room", everyone, b);
				Only("spam private", everyone, a, b);
				Only("secret room", everyone, b);
				Only("a trap", everyone, other);
				Only("after trap", everyone, other);
			}
		}

		[Fact]
		public void Commands()
		{
			using (EngineHost e = new EngineHost())
			{
				Browser admin = e.Browser(), g = e.Browser(), h = e.Browser(), w = e.Browser(), v = e.Browser();
				admin.Login("Admin", 0, "admin");
				g.Login("g", 0);
				h.Login("h", 0);
				Live(admin, g, h);

				string[] guarded = { "//lock", "//unlock", "//accept", "//deny", "//hiding", "//alert /t:x", "//warn /t:x", "//illu", "//ban", "//chan" };
				for (int i = 0; i < guarded.Length; i++)
				{
					g.Say(guarded[i], 1, "h");
					EngineHost.WaitFor(() => Regex.Matches(g.Received, Regex.Escape(NoPower)).Count == i + 1, 8);
				}

				g.Say("//status /b");
				Sees(g, @"Your online status has been set to \'Busy\'','','',0,0,0);</script><script>parent.reloadlisting();</script>");
				g.Say("//status /h");
				Sees(g, @"You are not allowed to set online status as \'Hidden\'");
				g.Say("//me");
				Sees(g, "parent.put(3,'IP address is 127.0.0.1','g'");
				g.Say("//view", 1, "h");
				Sees(g, "parent.put(3,'Room:Food & Cuisine&nbsp; IP address is 127.0.*.*','h'");
				g.Say("//view");
				Sees(g, "User not specified.");
				admin.Say("//view", 1, "g");
				Sees(admin, "IP address is 127.0.0.1 PC ID ");
				g.Say("//search /t:H");
				Sees(g, "parent.put(3,' has been found. ','h'");
				g.Say("//search /t:zz");
				Sees(g, "The following nick is not found: zz'");

				admin.Say("//lock");
				Sees(h, "Room is locked by moderator Admin");
				Assert.True(((Room)e.Controller.GetRooms()[0]).IsClosed);
				admin.Say("//lock");
				Sees(admin, @"Can\'t lock a locked room.");
				w.Login("w", 0);
				v.Login("v", 0);
				Live(w, v);
				admin.Say("//accept /l");
				Sees(admin, "parent.pl(\"Pending Users\",new Array(new Array('w','hi',''),new Array('v','hi','')))");
				admin.Say("//deny", 1, "w");
				Sees(h, "parent.put(8,'','Admin','w',0,0,0)");
				admin.Say("//accept", 1, "w");
				Sees(admin, "Operation failed. Selected user is not online.");
				admin.Say("//accept", 1, "v");
				Sees(v, "parent.put(8,'','Admin','v',1,0,0)");
				admin.Say("//unlock");
				Sees(h, "Room is unlocked by moderator Admin");

				admin.Say("//status /h");
				admin.Say("//hiding");
				Sees(admin, "parent.pl(\"Hiding Users\",new Array(new Array('Admin','hi','')))");
				admin.Say("//alert /t:\"hello all\"");
				Sees(h, "parent.put(1,'hello all'");
				admin.Say("//alert");
				Sees(admin, "Operation failed. No content provided.");
				admin.Say("//warn /t:stop", 1, "g");
				Sees(g, "parent.put(1,'stop'");
				Sees(admin, "Warning has been sent to the following user: g");

				admin.Say("//illu", 1, "g");
				Sees(admin, "Talk-to-oneself trap has been imposed on g");
				g.Say("g-illu");
				admin.Say("//illu /l");
				Sees(admin, "parent.pl(\"Talk-to-oneself Users\",new Array(new Array('g','Food & Cuisine','')))");
				admin.Say("//illu /u", 1, "g");
				Sees(admin, "Talk-to-oneself trap has been removed from g");
				g.Say("g-free");
				Sees(h, "g-free");
				Assert.True(g.Received.Contains("g-illu"));
				Assert.False(h.Received.Contains("g-illu"));

				admin.Say("//chan /p /m:5", 1, "v");
				Sees(admin, "Channel-blocking imposed on the selected user among the following channel(s):  Room Channel, valid 5min");
				v.Say("v-blocked");
				Sees(v, NoChannel);
				admin.Say("//chan");
				Sees(admin, "Please specify a user.");
				v.Say("//quit");
				Sees(h, "parent.put(9,'','v'");
			}
		}

		[Fact]
		public void BansKeepUsersOutAcrossARestart()
		{
			using (EngineHost e = new EngineHost())
			{
				IController c = e.Controller;
				c.SetRedirect(1, "http://127.0.0.1/pc");
				c.SetRedirect(3, "http://127.0.0.1/nick");
				c.SetRedirect(6, "http://127.0.0.1/room");
				e.Members.CreateUser("keeper", "pw", (int)(TicketOptions.Logon | TicketOptions.NoPending | TicketOptions.Ban | TicketOptions.RestrictIP), 5);
				Browser admin = e.Browser(), keeper = e.Browser(), n = e.Browser(), p = e.Browser(), r = e.Browser("127.0.0.2"), f = e.Browser("127.0.0.3"), ch = e.Browser();
				admin.Login("Admin", 1, "admin");
				keeper.Login("keeper", 0, "pw");
				n.Login("n", 0);
				p.Login("p", 0);
				r.Login("r", 0);
				f.Login("f", 0);
				ch.Login("ch", 0);
				Live(admin, keeper, n, p, r, f, ch);

				admin.Say("//ban /n /m:5", 1, "n");
				Sees(keeper, "parent.put(6,'','Admin','n',5,0,0)");
				Sees(admin, "The following user is kicked out: n(Nick blocked), valid 5min");
				admin.Say("//ban /h /m:5", 1, "p");
				Sees(keeper, "parent.put(6,'','Admin','p',5,0,0)");
				Sees(admin, "The following user is kicked out: p(Pc blocked), valid 5min");
				keeper.Say("//ban /r:ffffffff /m:5", 1, "r");
				Sees(keeper, "parent.put(6,'','keeper','r',5,0,0)");
				admin.Say("//ban /b:ffffffff /m:5", 1, "f");
				Sees(keeper, "parent.put(6,'','Admin','f',5,0,0)");
				admin.Say("//chan /p /a /m:5", 1, "ch");
				Sees(admin, "Channel-blocking imposed");

				Assert.Contains("Location: http://127.0.0.1/room", e.Browser("127.0.0.2").Login("r2", 0));
				Assert.Contains("FlexEngineSession", e.Browser("127.0.0.2").Login("r3", 1, "", false));
				for (int restart = 0; restart < 2; restart++)
				{
					Assert.Contains("Location: http://127.0.0.1/nick", e.Browser().Login("N", 1));
					Assert.Contains("Location: http://127.0.0.1/pc", p.Login("p2", 1));
					Assert.Equal("", f.Request("GET", "/"));
					Assert.StartsWith("HTTP/1.1 200", e.Browser().Request("GET", "/"));
					ch.Login("ch", 0);
					ch.Say("ch-blocked");
					Sees(ch, NoChannel);
					e.Stop();
					e.Start();
				}
			}
		}
	}
}
