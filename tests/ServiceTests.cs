using System;
using System.Collections;
using System.IO;
using ElroZa;
using ElroZa.Interfaces;
using Xunit;

namespace ElroZa.Tests
{
	[Collection("engine")]
	public class ServiceTests
	{
		static Room Find(IController c, string name)
		{
			foreach (Room r in c.GetRooms())
				if (r.RoomName == name)
					return r;
			return null;
		}

		[Fact]
		public void ServiceStartsAnswersAndStops()
		{
			using (EngineHost e = new EngineHost(adminPassword: "chosen"))
			{
				Assert.StartsWith("HTTP/1.1 200 OK", e.Browser().Request("GET", "/"));
				Assert.True(e.Controller.EngineRunning);
				bool right, wrong;
				int ticket, level;
				Assert.True(e.Members.GetUser("Admin", "chosen", out right, out ticket, out level));
				Assert.True(right);
				e.Members.GetUser("Admin", "admin", out wrong, out ticket, out level);
				Assert.False(wrong);
				e.Stop();
				Assert.False(EngineHost.Connects(e.HttpPort));
				Assert.False(EngineHost.Connects(e.RemotingPort));
			}
		}

		[Fact]
		public void ControllerSteersTheEngine()
		{
			using (EngineHost e = new EngineHost())
			{
				IController c = e.Controller;
				Assert.False(c.ResetRequired);
				c.MaxClients = 15;
				Assert.Equal(15, c.MaxClients);
				Assert.False(c.ResetRequired);
				c.ListeningPort = e.HttpPort;
				Assert.True(c.ResetRequired);
				c.Reset();
				Assert.False(c.ResetRequired);
				c.ListeningIP = "127.0.0.1";
				Assert.True(c.ResetRequired);
				Assert.Equal("127.0.0.1", c.ListeningIP);

				c.AddRoom(-1, "Lobby", 7, true);
				Room r = Find(c, "Lobby");
				Assert.True(r.IsClosed);
				Assert.Equal(7, r.ExtID);
				c.AddRoom(r.ID, "Hall", 8, false);
				Assert.Null(Find(c, "Lobby"));
				Assert.Equal(r.ID, Find(c, "Hall").ID);
				Assert.False(Find(c, "Hall").IsClosed);
				c.DeleteRoom(r.ID);
				Assert.Null(Find(c, "Hall"));
				Assert.Equal(4, c.GetRooms().Count);

				c.SetRedirect(3, "http://127.0.0.1/full");
				c.SetRedirect(10, "http://127.0.0.1/none");
				Assert.Equal("http://127.0.0.1/full", c.GetRedirect(3));
				Assert.Null(c.GetRedirect(10));
				Assert.Null(c.GetRedirect(-1));

				c.Stop();
				Assert.False(c.EngineRunning);
				Assert.False(EngineHost.Connects(e.HttpPort));
				c.Reset();
				EngineHost.WaitFor(() => c.EngineRunning && EngineHost.Connects(e.HttpPort));

				Assert.Equal("Demo", c.FamilyName);
				Assert.Equal("4-0306-02", c.ProductSn);
				Assert.Equal(20, c.MaxClientsSupported);
				Assert.Equal(new Version(1, 0, 0, 0), c.EngineVersion);
				Assert.True(c.Activated);
				Assert.False(c.ResetRequired);
				Assert.True(c.ActivateEngine("0000"));
				Assert.True(c.ResetRequired);
			}
		}

		[Fact]
		public void SettingsSurviveARestart()
		{
			using (EngineHost e = new EngineHost())
			{
				string other = Path.Combine(e.Dir, "other");
				Directory.CreateDirectory(other);
				IController c = e.Controller;
				c.RootDir = other;
				c.AddRoom(-1, "Kept", 5, false);
				c.RegPublicly = "bad(word)?";
				c.SetRedirect(2, "http://127.0.0.1/long");
				e.Stop();
				e.Start();
				c = e.Controller;
				Assert.Equal(other, c.RootDir);
				Assert.Equal(5, Find(c, "Kept").ExtID);
				Assert.Equal("bad(word)?", c.RegPublicly);
				Assert.Equal("http://127.0.0.1/long", c.GetRedirect(2));
			}
		}

		[Fact]
		public void LogKeepsWhatTheFilterLetsThrough()
		{
			string dir = Path.Combine(Path.GetTempPath(), "elroza" + Guid.NewGuid().ToString("n"));
			Directory.CreateDirectory(dir);
			try
			{
				ServerLog log = new ServerLog();
				log.Open(dir);
				log.LogFilter = (int)(ServerLog.EntryType.HttpErr | ServerLog.EntryType.UserJoins);
				log.Log(ServerLog.EntryType.EngineEvent, 0, 0, "left out");
				log.Log(ServerLog.EntryType.HttpErr, 0x0100007f, 42, "GET /x 404 Not Found");
				log.Close();
				string text = File.ReadAllText(Directory.GetFiles(dir)[0]);
				Assert.DoesNotContain("left out", text);
				Assert.Contains("HttpErr\t127.0.0.1\t42\tGET /x 404 Not Found", text);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
