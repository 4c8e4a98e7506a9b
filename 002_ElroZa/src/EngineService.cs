/*
 * Hosts the chat engine as a Windows service: Main hands one instance to the service control
 * manager, and the constructor registers the event log source if it is absent. Start, stop and
 * system shutdown are all forwarded to the static Engine calls.
 */
using System.Diagnostics;
using System.ServiceProcess;
using ElroZa.Interfaces;

namespace ElroZa
{
	/// <summary>
	/// 本服务提供ElroZa 2.0对话引擎服务。
	/// </summary>
	public class EngineService : System.ServiceProcess.ServiceBase
	{
		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public EngineService()
		{
			// 该调用是 Windows.Forms 组件设计器所必需的。
			InitializeComponent();
			// The source is created only when it does not exist yet, so later event log entries
			// written under this name have a registered source.
			if(!EventLog.SourceExists(ServerDefault.EVENTLOGSOURCE))
				EventLog.CreateEventSource(ServerDefault.EVENTLOGSOURCE, null);
		}

		public static void Main()
		{
			ServiceBase[] ServicesToRun = new ServiceBase[] { new EngineService() };
			ServiceBase.Run(ServicesToRun);
		}

		private void InitializeComponent()
		{
			//
			// EngineService
			//
			this.CanShutdown = true;
			this.ServiceName = "ElroZaEngine";

		}

		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// 设置具体的操作，以便服务可以执行工作。
		/// </summary>
		protected override void OnStart(string[] args)
		{
			Engine.StartService();
		}

		/// <summary>
		/// 停止此服务。
		/// </summary>
		protected override void OnStop()
		{
			Engine.StopService();
		}

		protected override void OnShutdown()
		{
			Engine.StopService();
		}
	}
}
