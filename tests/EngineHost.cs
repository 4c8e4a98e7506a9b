using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;
using ElroZa.Interfaces;

namespace ElroZa.Tests
{
	/// <summary>
	/// The built Engine.exe and the shipped web root, copied to a temporary folder and run under mono-service
	/// as 002_ElroZa/start.sh runs it, on free loopback ports.
	/// </summary>
	public class EngineHost : IDisposable
	{
		public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "elroza" + Guid.NewGuid().ToString("n"));
		public readonly int HttpPort = FreePort(), RemotingPort = FreePort(), VerifierPort = FreePort();

		static EngineHost()
		{
			ChannelServices.RegisterChannel(new TcpClientChannel(), false);
		}

		/// <param name="settings">more elements of EngineRuntime.config's ServerSettings</param>
		/// <param name="adminPassword">the AdminPassword setting of Engine.exe.config</param>
		public EngineHost(string settings = "", string adminPassword = "admin")
		{
			Directory.CreateDirectory(Dir);
			foreach (string f in Directory.GetFiles(Path.Combine(Repo, "002_ElroZa/bin/Debug/net48")))
				if (f.EndsWith(".dll") || Path.GetFileName(f).StartsWith("Engine.exe"))
					File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
			CopyFiles(Path.Combine(Repo, "002_ElroZa/webroot"), Path.Combine(Dir, "webroot"));
			string cfg = Path.Combine(Dir, "Engine.exe.config");
			File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("3865", RemotingPort.ToString()).Replace("3866", VerifierPort.ToString())
				.Replace("\"admin\"", "\"" + adminPassword + "\""));
			File.WriteAllText(Path.Combine(Dir, "EngineRuntime.config"), "<ServerSettings><RootDir value=\"" + Dir
				+ "/webroot\" /><Port value=\"" + HttpPort + "\" />" + settings + "</ServerSettings>");
			Start();
		}

		public static void CopyFiles(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		string Lock
		{
			get { return Path.Combine(Dir, "engine.lock"); }
		}

		public void Start()
		{
			Process.Start(new ProcessStartInfo("mono-service", "-d:" + Dir + " -l:" + Lock + " " + Path.Combine(Dir, "Engine.exe")) { UseShellExecute = false }).WaitForExit();
			WaitFor(() => Connects(HttpPort));
		}

		public void Stop()
		{
			string pid = File.ReadAllText(Lock).Trim();
			Process.Start("kill", pid).WaitForExit();
			WaitFor(() => !Directory.Exists("/proc/" + pid));
		}

		public static bool Connects(int port)
		{
			try
			{
				using (new TcpClient("127.0.0.1", port))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public static void WaitFor(Func<bool> done, int seconds = 30)
		{
			for (DateTime end = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(100))
				if (DateTime.Now > end)
					throw new TimeoutException();
		}

		public IController Controller
		{
			get { return (IController)Activator.GetObject(typeof(IController), "tcp://127.0.0.1:" + RemotingPort + "/EngineController"); }
		}

		public IMemberService Members
		{
			get { return (IMemberService)Activator.GetObject(typeof(IMemberService), "tcp://127.0.0.1:" + RemotingPort + "/MemberService"); }
		}

		public Browser Browser(string address = "127.0.0.1")
		{
			return new Browser(HttpPort, address);
		}

		public void Dispose()
		{
			if (File.Exists(Lock))
				Stop();
			Directory.Delete(Dir, true);
		}
	}

	/// <summary>
	/// A browser's part: HTTP/1.0 requests over a socket that carry the cookies the engine sets, and the
	/// message stream of the chat page's frame.
	/// </summary>
	public class Browser : IDisposable
	{
		readonly int port;
		readonly string address;
		public string Cookies = "";
		readonly StringBuilder received = new StringBuilder();
		TcpClient stream;

		/// <param name="address">the loopback address the browser connects from</param>
		public Browser(int port, string address)
		{
			this.port = port;
			this.address = address;
		}

		TcpClient Send(string method, string path, string form, string headers)
		{
			TcpClient c = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0));
			c.Connect("127.0.0.1", port);
			byte[] req = Encoding.Default.GetBytes(method + " " + path + " HTTP/1.0\r\nCookie: " + Cookies + "\r\n" + headers
				+ (form == null ? "" : "Content-Length: " + form.Length + "\r\n") + "\r\n" + form);
			c.GetStream().Write(req, 0, req.Length);
			return c;
		}

		/// <summary>
		/// The whole response, or an empty text when the engine closes the connection unanswered.
		/// </summary>
		public string Request(string method, string path, string form = null, string headers = "")
		{
			string res;
			try
			{
				using (TcpClient c = Send(method, path, form, headers))
					res = new StreamReader(c.GetStream(), Encoding.Default).ReadToEnd();
			}
			catch (IOException)
			{
				return "";
			}
			foreach (string line in res.Substring(0, Math.Max(0, res.IndexOf("\r\n\r\n"))).Split('\n'))
				if (line.StartsWith("Set-cookie: "))
				{
					string cookie = line.Substring(12).Split(';')[0];
					string name = cookie.Split('=')[0] + "=";
					string kept = "";
					foreach (string old in Cookies.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries))
						if (!old.StartsWith(name))
							kept += old + "; ";
					Cookies = kept + cookie;
				}
			return res;
		}

		/// <summary>
		/// Logs in from the login page's form and opens the message stream, as the chat page's frame does.
		/// </summary>
		public string Login(string nick, int room, string pass = "", bool listen = true)
		{
			string page = Request("POST", "/chat.shtm", "USER=" + Uri.EscapeDataString(nick) + "&PASS=" + Uri.EscapeDataString(pass) + "&AboutMe=hi&roomid=" + room);
			if (listen && page.Contains("var myName="))
				Listen();
			return page;
		}

		public void Listen()
		{
			lock (received)
				received.Length = 0;
			stream = Send("GET", "/recv.shtm", null, "");
			new Thread(() =>
			{
				byte[] buf = new byte[4096];
				try
				{
					for (int n; (n = stream.GetStream().Read(buf, 0, buf.Length)) > 0; )
						lock (received)
							received.Append(Encoding.Default.GetString(buf, 0, n));
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Waits until the message stream flows, which it does a few seconds after it opens.
		/// </summary>
		public void WaitLive()
		{
			if (!Gets("Engine Serial Number"))
				throw new TimeoutException("no message stream");
		}

		public string Received
		{
			get { lock (received) return received.ToString(); }
		}

		/// <summary>
		/// Waits until the stream holds the text, and says whether it came.
		/// </summary>
		public bool Gets(string text, int seconds = 8)
		{
			try
			{
				EngineHost.WaitFor(() => Received.Contains(text), seconds);
				return true;
			}
			catch (TimeoutException)
			{
				return false;
			}
		}

		/// <summary>
		/// Posts a message or a //command from the chat page's form.
		/// </summary>
		public string Say(string body, int chan = 1, string tar = "")
		{
			return Request("POST", "/say.ccmd", "body=" + Uri.EscapeDataString(body) + "&chan=" + chan + "&tar=" + Uri.EscapeDataString(tar) + "&color=1&act=0");
		}

		public void Dispose()
		{
			if (stream != null)
				stream.Close();
		}
	}
}
