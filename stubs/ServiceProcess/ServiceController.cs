// Stand-in for the Windows service manager behind System.ServiceProcess.ServiceController, which Mono does not
// implement on Linux. Only what the control panel calls. Here the engine's service runs under mono-service, as
// the README starts it: it is Running while the lock file beside Engine.exe names a live process. Engine.exe is
// where the EnginePath setting of Panel.exe.config says; without it the service counts as not installed.
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4
	}

	public class ServiceController
	{
		public string ServiceName;

		private string Engine
		{
			get
			{
				XmlDocument config = new XmlDocument();
				config.Load("Panel.exe.config");
				XmlNode path = config.SelectSingleNode("/configuration/appSettings/add[@key='EnginePath']/@value");
				if (path == null || !File.Exists(path.Value))
					throw new InvalidOperationException("Service " + ServiceName + " was not found on this computer.");
				return Path.GetFullPath(path.Value);
			}
		}

		private string LockFile
		{
			get { return Path.Combine(Path.GetDirectoryName(Engine), "engine.lock"); }
		}

		private string Pid
		{
			get { return File.Exists(LockFile) ? File.ReadAllText(LockFile).Trim() : ""; }
		}

		public ServiceControllerStatus Status
		{
			get
			{
				string pid = Pid;
				return pid != "" && Directory.Exists("/proc/" + pid) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
			}
		}

		public bool CanStop
		{
			get { return Status == ServiceControllerStatus.Running; }
		}

		public void Start()
		{
			Process.Start(new ProcessStartInfo("mono-service", "-d:" + Path.GetDirectoryName(Engine) + " -l:" + LockFile + " " + Engine)
				{ UseShellExecute = false }).WaitForExit();
		}

		public void Stop()
		{
			Process.Start(new ProcessStartInfo("kill", Pid) { UseShellExecute = false }).WaitForExit();
		}

		public void Refresh()
		{
		}

		public void Close()
		{
		}
	}
}
