/*
 * A Windows Forms control panel that finds the engine's Windows service, connects to the engine
 * and member service through .NET Remoting proxies, and lets the user edit engine, member, room,
 * log, regex and redirect settings on tabs. Startup work runs off the UI thread: Init builds the
 * proxies, checks the service, then posts InitFinished back to the UI thread, which loads every
 * tab and starts a one-second timer. The Engine and Member fields double as connection state: any
 * remoting call that throws sets its proxy to null. The timer then disables the tabs and shows the
 * engine as unreachable until Init runs again after a service start, stop or engine reset.
 */
#region Using directives

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Runtime.Remoting;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using ElroZa.Interfaces ;

#endregion


namespace ElroZa.ControlPanel {
	public class MainForm :  Form {

        //以下几个常量根是一次性设定的，在整个生命周期都不会变动
        private const string NAMESPACE = "ElroZa.ControlPanel" ;
        private const string IPEmpty = "(Unspecified)" ;
        private const string NEWLINE = "\r\n" ;

        //临时变量
        private int NewPortSetting = 0 ;

        //提醒用户有关affect的affect过没有，根据false status则提醒提醒
        private bool WarnedCache = true ;
        /// <summary>
        /// Both start true so that the CheckedChanged events fired while LoadEngine fills the check
        /// boxes raise no warning; LoadEngine sets them false afterwards, so the first real user
        /// change warns once.
        /// </summary>
        private bool WarnedConn = true ;

        //这是在装载engine log列表的时候出来干扰用户的操作的一个。
        //比如你程序做自动读的时候，check所有log项目，那么就会
        //撼动ItemCheck 事件。询问当前事件是否经由程序控制
        //originated 的。
        private int InitLogOpCnt = 0 ;

        //程序状态
        private Icon IconRunning = null ;
        /// <summary>
        /// Status bar icons loaded from embedded resources; the timer alternates Running and Normal
        /// to blink while the engine runs, and uses Pausing when stopped and Error when
        /// unreachable.
        /// </summary>
        private Icon IconNormal = null ;
        private Icon IconPausing = null ;
        private Icon IconError = null ;

        //在装载的时候询问昰否要尝试启动service
        private bool StartSvcPromted = false ;
        //在装载的时候询问是否要尝试激活引擎
        private bool ActivatePromted = false ;

        //代理对象
		private IController Engine = null ;
		/// <summary>
		/// Remoting proxies; null means not connected or lost, and every handler checks for null
		/// before calling through them.
		/// </summary>
		private IMemberService Member = null ;

		/// <summary>
		/// Set once Panel.exe.config has been applied, so later Init runs skip
		/// RemotingConfiguration.Configure, which would reject a second registration of the same
		/// types.
		/// </summary>
		private bool RemotingInited = false ;
		private bool ServiceInstalled = false ;
		private bool ServiceStarted = false ;
		private bool EngineActivated = false ;

		#region MainForm
		#region 成员
		#region Dtors and Init
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Single-bit flags combined into the engine's log filter; LoadLog tests each bit and
		/// tLog_btnUpdate_Click sums the checked ones back into one integer.
		/// </summary>
		public enum EntryType {
			EngineEvent		= 0x0001 ,
			SocketEvent		= 0x0002 ,
			RoomEvent		= 0x0004 ,
			UserJoins		= 0x0008 ,
			UserQuits		= 0x0020 ,
			UserCommand		= 0x0040 ,
			MsgEvent		= 0x0080 ,
			AdminEvent		= 0x0100 ,
			Http200			= 0x0200 ,
			HttpErr			= 0x0400 ,
			UserDenied		= 0x0800
		} ;

		/// <summary>
		/// The form is built and shown before the engine is contacted. Init is started on a
		/// thread-pool thread through the delegate's BeginInvoke, so slow service or remoting
		/// checks do not block the window from appearing.
		/// </summary>
		public MainForm() {

			InitializeComponent();

            // read icons from assembly
			Assembly		asm		= Assembly.GetEntryAssembly() ;
            IconRunning				= new Icon(asm.GetManifestResourceStream(NAMESPACE + ".e_running.ico")) ;
			IconNormal				= new Icon(asm.GetManifestResourceStream(NAMESPACE + ".e_normal.ico")) ;
			IconError				= new Icon(asm.GetManifestResourceStream(NAMESPACE + ".e_error.ico")) ;
            IconPausing				= new Icon(asm.GetManifestResourceStream(NAMESPACE + ".e_pausing.ico")) ;

			MethodInvoker		assync	= new MethodInvoker(Init) ;
			assync.BeginInvoke(null, null) ;
			
        }

		/// <summary>
		/// Windows Forms and the COM folder browser need a single-threaded apartment on the UI
		/// thread.
		/// </summary>
		[STAThread]
		static void Main() {
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Releases the designer-created components, which include the timer, tooltip and image
		/// list.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing)
				if (components != null) 
					components.Dispose();

			base.Dispose(disposing);
		}

        #endregion
        #region Component Designer generated code
		private System.Windows.Forms.StatusBar myStatusBar;
		private System.Windows.Forms.TabControl tabMain;
		private System.Windows.Forms.TabPage pEngine;
		private System.Windows.Forms.TabPage pRoom;
		private System.Windows.Forms.Panel pnRoomMain;
		private System.Windows.Forms.ListView lRooms;
		private System.Windows.Forms.Panel pnRoomBtn;
		private System.Windows.Forms.Button btnAddNew;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.ColumnHeader Col1;
		private System.Windows.Forms.ColumnHeader Col2;
		private System.Windows.Forms.ColumnHeader Col3;
		private System.Windows.Forms.ColumnHeader Col4;
		private System.Windows.Forms.Button btnOKRoom;
		private System.Windows.Forms.TabPage pRedirect;
		private System.Windows.Forms.Panel pnRedirectMain;
		private System.Windows.Forms.ListView lRedirect;
		private System.Windows.Forms.ColumnHeader ColReason;
		private System.Windows.Forms.ColumnHeader ColRedirect;
		private System.Windows.Forms.Panel pnRedirectBtn;
		private System.Windows.Forms.Button btnOKRedirect;
		private System.Windows.Forms.GroupBox gUsers;
		private System.Windows.Forms.NumericUpDown inpUsers;
		private System.Windows.Forms.GroupBox gIP;
		private System.Windows.Forms.TextBox inpPort;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.Label lblIP;
		private System.Windows.Forms.ComboBox inpIP;
		private System.Windows.Forms.Label lblRoot;
		private System.Windows.Forms.Button btnBrowse1;
		private System.Windows.Forms.TextBox inpRoot;
		private System.Windows.Forms.LinkLabel lnkRoot;
		private System.Windows.Forms.Button btnOKEngine;
		private System.Windows.Forms.CheckBox cbKeepAlive;
		private System.Windows.Forms.CheckBox cbCache;
		private System.Windows.Forms.Label lblLogUnspt;
		private System.Windows.Forms.ListView lLog;
		private System.Windows.Forms.Label lblLogOps;
		private System.Windows.Forms.Button btnOKLog;
		private System.Windows.Forms.Label lblLogPath;
		private System.Windows.Forms.TextBox inpLogPath;
		private System.Windows.Forms.Button btnBrowse2;
		private System.Windows.Forms.Label lblRegexUnspt;
		private System.Windows.Forms.GroupBox gCritical;
		private System.Windows.Forms.TextBox inpRegS;
		private System.Windows.Forms.Button btnOKRegex;
		private System.Windows.Forms.Label lblRegex;
		private System.Windows.Forms.GroupBox gPublic;
		private System.Windows.Forms.TextBox inpRegP;
		private System.Windows.Forms.GroupBox gPrivate;
		private System.Windows.Forms.TextBox inpRegV;
		private System.Windows.Forms.TabPage pMember;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnNewMember;
		private System.Windows.Forms.Button btnEditMember;
		private System.Windows.Forms.Button btnDelMember;
		private System.Windows.Forms.ListView lMembers;
		private System.Windows.Forms.ImageList myImg;
		private System.Windows.Forms.TabPage pRegex;
		private System.Windows.Forms.TabPage pLog;
		private System.Windows.Forms.MainMenu myMenu;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.StatusBarPanel pnStatus;
		private System.Windows.Forms.StatusBarPanel pnEngineStatus;
		private System.Windows.Forms.ColumnHeader Col5;
		private System.Windows.Forms.Timer UITimer;
		private System.Windows.Forms.MenuItem mnFile;
		private System.Windows.Forms.MenuItem miEngineRestart;
		private System.Windows.Forms.MenuItem miEngineStop;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MenuItem miSvcStart;
		private System.Windows.Forms.MenuItem miSvcStop;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miIndex;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem miAbout;
		private System.Windows.Forms.MenuItem miActivate;
		private System.Windows.Forms.MenuItem miWinSvc;
		private System.Windows.Forms.Label lblLinkInfo;
		private System.Windows.Forms.ToolTip myTip;

		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the
		/// code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			ResourceManager resources = new ResourceManager(typeof (MainForm));
			this.myStatusBar = new System.Windows.Forms.StatusBar();
			this.pnStatus = new System.Windows.Forms.StatusBarPanel();
			this.pnEngineStatus = new System.Windows.Forms.StatusBarPanel();
			this.tabMain = new System.Windows.Forms.TabControl();
			this.pEngine = new System.Windows.Forms.TabPage();
			this.gUsers = new System.Windows.Forms.GroupBox();
			this.inpUsers = new System.Windows.Forms.NumericUpDown();
			this.gIP = new System.Windows.Forms.GroupBox();
            this.lblLinkInfo = new System.Windows.Forms.Label();
			this.inpPort = new System.Windows.Forms.TextBox();
			this.lblPort = new System.Windows.Forms.Label();
			this.lblIP = new System.Windows.Forms.Label();
			this.inpIP = new System.Windows.Forms.ComboBox();
			this.lnkRoot = new System.Windows.Forms.LinkLabel();
			this.btnOKEngine = new System.Windows.Forms.Button();
			this.cbKeepAlive = new System.Windows.Forms.CheckBox();
			this.cbCache = new System.Windows.Forms.CheckBox();
			this.lblRoot = new System.Windows.Forms.Label();
			this.inpRoot = new System.Windows.Forms.TextBox();
			this.btnBrowse1 = new System.Windows.Forms.Button();
			this.pMember = new System.Windows.Forms.TabPage();
			this.lMembers = new System.Windows.Forms.ListView();
			this.myImg = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnNewMember = new System.Windows.Forms.Button();
			this.btnEditMember = new System.Windows.Forms.Button();
			this.btnDelMember = new System.Windows.Forms.Button();
			this.pRoom = new System.Windows.Forms.TabPage();
			this.pnRoomMain = new System.Windows.Forms.Panel();
			this.lRooms = new System.Windows.Forms.ListView();
			this.Col1 = new System.Windows.Forms.ColumnHeader();
			this.Col2 = new System.Windows.Forms.ColumnHeader();
			this.Col3 = new System.Windows.Forms.ColumnHeader();
			this.Col4 = new System.Windows.Forms.ColumnHeader();
			this.Col5 = new System.Windows.Forms.ColumnHeader();
			this.pnRoomBtn = new System.Windows.Forms.Panel();
			this.btnAddNew = new System.Windows.Forms.Button();
			this.btnOKRoom = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.pLog = new System.Windows.Forms.TabPage();
			this.lblLogUnspt = new System.Windows.Forms.Label();
			this.lLog = new System.Windows.Forms.ListView();
			this.lblLogOps = new System.Windows.Forms.Label();
			this.btnOKLog = new System.Windows.Forms.Button();
			this.lblLogPath = new System.Windows.Forms.Label();
			this.inpLogPath = new System.Windows.Forms.TextBox();
			this.btnBrowse2 = new System.Windows.Forms.Button();
			this.pRegex = new System.Windows.Forms.TabPage();
			this.lblRegexUnspt = new System.Windows.Forms.Label();
			this.gCritical = new System.Windows.Forms.GroupBox();
			this.inpRegS = new System.Windows.Forms.TextBox();
			this.btnOKRegex = new System.Windows.Forms.Button();
			this.lblRegex = new System.Windows.Forms.Label();
			this.gPublic = new System.Windows.Forms.GroupBox();
			this.inpRegP = new System.Windows.Forms.TextBox();
			this.gPrivate = new System.Windows.Forms.GroupBox();
			this.inpRegV = new System.Windows.Forms.TextBox();
			this.pRedirect = new System.Windows.Forms.TabPage();
			this.pnRedirectMain = new System.Windows.Forms.Panel();
			this.lRedirect = new System.Windows.Forms.ListView();
			this.ColReason = new System.Windows.Forms.ColumnHeader();
			this.ColRedirect = new System.Windows.Forms.ColumnHeader();
			this.pnRedirectBtn = new System.Windows.Forms.Panel();
			this.btnOKRedirect = new System.Windows.Forms.Button();
			this.myMenu = new System.Windows.Forms.MainMenu();
			this.mnFile = new System.Windows.Forms.MenuItem();
			this.miEngineRestart = new System.Windows.Forms.MenuItem();
			this.miEngineStop = new System.Windows.Forms.MenuItem();
			this.miActivate = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miWinSvc = new System.Windows.Forms.MenuItem();
			this.miSvcStart = new System.Windows.Forms.MenuItem();
			this.miSvcStop = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miIndex = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.miAbout = new System.Windows.Forms.MenuItem();
			this.UITimer = new System.Windows.Forms.Timer(this.components);
			this.myTip = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize) (this.pnStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.pnEngineStatus)).BeginInit();
			this.tabMain.SuspendLayout();
			this.pEngine.SuspendLayout();
			this.gUsers.SuspendLayout();
			((System.ComponentModel.ISupportInitialize) (this.inpUsers)).BeginInit();
			this.gIP.SuspendLayout();
			this.pMember.SuspendLayout();
			this.panel1.SuspendLayout();
			this.pRoom.SuspendLayout();
			this.pnRoomMain.SuspendLayout();
			this.pnRoomBtn.SuspendLayout();
			this.pLog.SuspendLayout();
			this.pRegex.SuspendLayout();
			this.gCritical.SuspendLayout();
			this.gPublic.SuspendLayout();
			this.gPrivate.SuspendLayout();
			this.pRedirect.SuspendLayout();
			this.pnRedirectMain.SuspendLayout();
			this.pnRedirectBtn.SuspendLayout();
			this.SuspendLayout();
			// 
			// myStatusBar
			// 
			this.myStatusBar.Location = new System.Drawing.Point(0, 273);
			this.myStatusBar.Name = "myStatusBar";
			this.myStatusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {this.pnStatus, this.pnEngineStatus});
			this.myStatusBar.ShowPanels = true;
			this.myStatusBar.Size = new System.Drawing.Size(488, 20);
			this.myStatusBar.SizingGrip = false;
			this.myStatusBar.TabIndex = 3;
			// 
			// pnStatus
			// 
			this.pnStatus.Text = "Ready";
			this.pnStatus.Width = 300;
			// 
			// pnEngineStatus
			// 
			this.pnEngineStatus.ToolTipText = "Engine status";
			this.pnEngineStatus.Width = 200;
			// 
			// tabMain
			// 
			this.tabMain.Controls.AddRange(new System.Windows.Forms.Control[] {this.pEngine, this.pMember, this.pRoom, this.pLog, this.pRegex, this.pRedirect});
			this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabMain.Enabled = false;
			this.tabMain.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.tabMain.Name = "tabMain";
			this.tabMain.SelectedIndex = 0;
			this.tabMain.Size = new System.Drawing.Size(488, 273);
			this.tabMain.TabIndex = 4;
			// 
			// pEngine
			// 
			this.pEngine.Controls.AddRange(new System.Windows.Forms.Control[] {this.gUsers, this.gIP, this.btnOKEngine, this.cbKeepAlive, this.cbCache, this.lblRoot, this.inpRoot, this.btnBrowse1});
			this.pEngine.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.pEngine.Location = new System.Drawing.Point(4, 23);
			this.pEngine.Name = "pEngine";
			this.pEngine.Size = new System.Drawing.Size(480, 246);
			this.pEngine.TabIndex = 0;
			this.pEngine.Text = "Engine";
			// 
			// gUsers
			// 
			this.gUsers.Controls.AddRange(new System.Windows.Forms.Control[] {this.inpUsers});
			this.gUsers.Location = new System.Drawing.Point(312, 56);
			this.gUsers.Name = "gUsers";
			this.gUsers.Size = new System.Drawing.Size(152, 120);
			this.gUsers.TabIndex = 4;
			this.gUsers.TabStop = false;
			this.gUsers.Text = "Max Users";
			this.myTip.SetToolTip(this.gUsers, "Specify a number that\'s just enough to hold all your chatroom users.\r\nThe smaller" +
					" number, the faster engine will perform.");
			// 
			// inpUsers
			// 
			this.inpUsers.Increment = new System.Decimal(new int[] {50, 0, 0, 0});
			this.inpUsers.Location = new System.Drawing.Point(16, 32);
			this.inpUsers.Maximum = new System.Decimal(new int[] {60000, 0, 0, 0});
			this.inpUsers.Name = "inpUsers";
			this.inpUsers.TabIndex = 6;
            this.myTip.SetToolTip(this.inpUsers, "Specify a number that\'s just enough to hold all your chatroom users.\r\nThe smaller" +
					" number, the faster engine will perform.");
            this.inpUsers.Value = new System.Decimal(new int[] {10, 0, 0, 0});
			this.inpUsers.TextChanged += new System.EventHandler(this.tEngine_Changed);
			this.inpUsers.ValueChanged += new System.EventHandler(this.tEngine_Changed);
			// 
			// gIP
			// 
			this.gIP.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.lblLinkInfo,
			this.inpPort,
			this.lblPort,
			this.lblIP,
			this.inpIP,
			this.lnkRoot});
			this.gIP.Location = new System.Drawing.Point(8, 56);
			this.gIP.Name = "gIP";
			this.gIP.Size = new System.Drawing.Size(288, 120);
			this.gIP.TabIndex = 3;
			this.gIP.TabStop = false;
            // 
            // lblLinkInfo
            // 
            this.lblLinkInfo.Font = new System.Drawing.Font("Arial", 8.25F);
            this.lblLinkInfo.Location = new System.Drawing.Point(8, 96);
            this.lblLinkInfo.Name = "lblLinkInfo";
            this.lblLinkInfo.Size = new System.Drawing.Size(264, 16);
            this.lblLinkInfo.TabIndex = 8;
            this.lblLinkInfo.Text = "Click the above link to open chat room";
            this.lblLinkInfo.Visible = false;
			// 
			// inpPort
			// 
			this.inpPort.Location = new System.Drawing.Point(192, 32);
			this.inpPort.MaxLength = 5;
			this.inpPort.Name = "inpPort";
			this.inpPort.Size = new System.Drawing.Size(56, 22);
			this.inpPort.TabIndex = 4;
            this.inpPort.Text = "";
			this.myTip.SetToolTip(this.inpPort, "Engine will be listening at this port.\r\nPort number varies from 1 to 65535.\r\nIf " +
					"port already taken by other apps,\r\nengine won\'t be able to start.");
			this.inpPort.TextChanged += new System.EventHandler(this.tEngine_Changed);
			// 
			// lblPort
			// 
			this.lblPort.Location = new System.Drawing.Point(192, 16);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(56, 16);
			this.lblPort.TabIndex = 1;
			this.lblPort.Text = "Tcp Port";
			this.lblPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblIP
			// 
			this.lblIP.Location = new System.Drawing.Point(8, 16);
			this.lblIP.Name = "lblIP";
			this.lblIP.Size = new System.Drawing.Size(88, 16);
			this.lblIP.TabIndex = 3;
			this.lblIP.Text = "IP Address";
			this.lblIP.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// inpIP
			// 
			this.inpIP.Location = new System.Drawing.Point(8, 32);
            this.inpIP.MaxLength = 255;
			this.inpIP.Name = "inpIP";
			this.inpIP.TabIndex = 3;
			this.myTip.SetToolTip(this.inpIP, "Engine will be listening at this address.\r\nIf not specified, engine listens at " +
					"all NICs installed.");
			this.inpIP.TextChanged += new System.EventHandler(this.tEngine_Changed);
			this.inpIP.Leave += new System.EventHandler(this.tbEngine_IPLeave);
			this.inpIP.SelectedIndexChanged += new System.EventHandler(this.tEngine_Changed);
			// 
			// lnkRoot
			// 
			this.lnkRoot.Font = new System.Drawing.Font("Verdana", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.lnkRoot.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lnkRoot.Location = new System.Drawing.Point(8, 80);
			this.lnkRoot.Name = "lnkRoot";
			this.lnkRoot.Size = new System.Drawing.Size(264, 16);
			this.lnkRoot.TabIndex = 5;
			this.lnkRoot.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.tEngine_lnkRoot_LinkClicked);
			// 
			// btnOKEngine
			// 
			this.btnOKEngine.Enabled = false;
			this.btnOKEngine.Location = new System.Drawing.Point(336, 208);
			this.btnOKEngine.Name = "btnOKEngine";
			this.btnOKEngine.Size = new System.Drawing.Size(128, 24);
			this.btnOKEngine.TabIndex = 9;
			this.btnOKEngine.Text = "&Update Engine";
			this.myTip.SetToolTip(this.btnOKEngine, "Submit changes to engine");
			this.btnOKEngine.Click += new System.EventHandler(this.tEngine_btnUpdate_Click);
			// 
			// cbKeepAlive
			// 
			this.cbKeepAlive.Location = new System.Drawing.Point(16, 216);
			this.cbKeepAlive.Name = "cbKeepAlive";
			this.cbKeepAlive.Size = new System.Drawing.Size(176, 16);
			this.cbKeepAlive.TabIndex = 8;
			this.cbKeepAlive.Text = "Connection Keep-Alive";
			this.myTip.SetToolTip(this.cbKeepAlive, "HTTP 1.1 Connection KeepAlive feature consumes more system resources.");
			this.cbKeepAlive.CheckedChanged += new System.EventHandler(this.tEngine_cbKeepAlive_CheckedChanged);
			// 
			// cbCache
			// 
			this.cbCache.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.cbCache.Location = new System.Drawing.Point(16, 192);
			this.cbCache.Name = "cbCache";
			this.cbCache.Size = new System.Drawing.Size(128, 16);
			this.cbCache.TabIndex = 7;
			this.cbCache.Text = "Disable Cache";
			this.myTip.SetToolTip(this.cbCache, "Don\'t disable cache unless you\'re debugging Web pages.");
			this.cbCache.CheckedChanged += new System.EventHandler(this.tEngine_cbCache_CheckedChanged);
			// 
			// lblRoot
			// 
			this.lblRoot.Location = new System.Drawing.Point(16, 8);
			this.lblRoot.Name = "lblRoot";
			this.lblRoot.Size = new System.Drawing.Size(96, 16);
			this.lblRoot.TabIndex = 7;
			this.lblRoot.Text = "Local Path";
			this.lblRoot.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// inpRoot
			// 
			this.inpRoot.Location = new System.Drawing.Point(16, 24);
            this.inpRoot.MaxLength = 256;
			this.inpRoot.Name = "inpRoot";
			this.inpRoot.Size = new System.Drawing.Size(368, 22);
			this.inpRoot.TabIndex = 1;
            this.inpRoot.Text = "";
			this.myTip.SetToolTip(this.inpRoot, "Path to a local folder that holds the Web pages.");
			this.inpRoot.TextChanged += new System.EventHandler(this.tEngine_Changed);
			// 
			// btnBrowse1
			// 
			this.btnBrowse1.Location = new System.Drawing.Point(384, 24);
			this.btnBrowse1.Name = "btnBrowse1";
			this.btnBrowse1.TabIndex = 2;
			this.btnBrowse1.Text = "&Browse";
			this.btnBrowse1.Click += new System.EventHandler(this.tEngine_btnBrowse1_Click);
			// 
			// pMember
			// 
			this.pMember.Controls.AddRange(new System.Windows.Forms.Control[] {this.lMembers, this.panel1});
			this.pMember.Location = new System.Drawing.Point(4, 23);
			this.pMember.Name = "pMember";
			this.pMember.Size = new System.Drawing.Size(480, 246);
			this.pMember.TabIndex = 7;
			this.pMember.Text = "Member";
			// 
			// lMembers
			// 
			this.lMembers.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lMembers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lMembers.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.lMembers.FullRowSelect = true;
			this.lMembers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lMembers.HideSelection = false;
			this.lMembers.LargeImageList = this.myImg;
			this.lMembers.MultiSelect = false;
			this.lMembers.Name = "lMembers";
			this.lMembers.Size = new System.Drawing.Size(480, 206);
			this.lMembers.SmallImageList = this.myImg;
			this.lMembers.TabIndex = 10;
			this.lMembers.View = System.Windows.Forms.View.List;
			this.lMembers.DoubleClick += new System.EventHandler(this.tMem_EditItem);
			this.lMembers.SelectedIndexChanged += new System.EventHandler(this.tMem_lMem_SelectedIndexChanged);
			// 
			// myImg
			// 
			this.myImg.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.myImg.ImageSize = new System.Drawing.Size(16, 16);
			this.myImg.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("myImg.ImageStream")));
			this.myImg.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {this.btnNewMember, this.btnEditMember, this.btnDelMember});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 206);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(480, 40);
			this.panel1.TabIndex = 9;
			// 
			// btnNewMember
			// 
			this.btnNewMember.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.btnNewMember.Location = new System.Drawing.Point(48, 8);
			this.btnNewMember.Name = "btnNewMember";
			this.btnNewMember.Size = new System.Drawing.Size(96, 24);
			this.btnNewMember.TabIndex = 2;
			this.btnNewMember.Text = "&New Profile";
			this.myTip.SetToolTip(this.btnNewMember, "Click to add a new member profile");
			this.btnNewMember.Click += new System.EventHandler(this.tMem_btnNew_Click);
			// 
			// btnEditMember
			// 
			this.btnEditMember.Enabled = false;
			this.btnEditMember.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.btnEditMember.Location = new System.Drawing.Point(232, 8);
			this.btnEditMember.Name = "btnEditMember";
			this.btnEditMember.Size = new System.Drawing.Size(96, 24);
			this.btnEditMember.TabIndex = 3;
			this.btnEditMember.Text = "&Edit";
			this.myTip.SetToolTip(this.btnEditMember, "Edit selected profile");
			this.btnEditMember.Click += new System.EventHandler(this.tMem_EditItem);
			// 
			// btnDelMember
			// 
			this.btnDelMember.Enabled = false;
			this.btnDelMember.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.btnDelMember.Location = new System.Drawing.Point(336, 8);
			this.btnDelMember.Name = "btnDelMember";
			this.btnDelMember.Size = new System.Drawing.Size(96, 24);
			this.btnDelMember.TabIndex = 4;
			this.btnDelMember.Text = "&Delete";
			this.myTip.SetToolTip(this.btnDelMember, "Delete selected profile");
			this.btnDelMember.Click += new System.EventHandler(this.tMem_btnDel_Click);
			// 
			// pRoom
			// 
			this.pRoom.Controls.AddRange(new System.Windows.Forms.Control[] {this.pnRoomMain, this.pnRoomBtn});
			this.pRoom.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.pRoom.Location = new System.Drawing.Point(4, 23);
			this.pRoom.Name = "pRoom";
			this.pRoom.Size = new System.Drawing.Size(480, 246);
			this.pRoom.TabIndex = 1;
			this.pRoom.Text = "Room";
			this.pRoom.Visible = false;
			// 
			// pnRoomMain
			// 
			this.pnRoomMain.Controls.AddRange(new System.Windows.Forms.Control[] {this.lRooms});
			this.pnRoomMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnRoomMain.Name = "pnRoomMain";
			this.pnRoomMain.Size = new System.Drawing.Size(480, 206);
			this.pnRoomMain.TabIndex = 9;
			// 
			// lRooms
			// 
			this.lRooms.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lRooms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.Col1, this.Col2, this.Col3, this.Col4, this.Col5});
			this.lRooms.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lRooms.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.lRooms.FullRowSelect = true;
			this.lRooms.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lRooms.HideSelection = false;
			this.lRooms.MultiSelect = false;
			this.lRooms.Name = "lRooms";
			this.lRooms.Size = new System.Drawing.Size(480, 206);
			this.lRooms.TabIndex = 1;
			this.lRooms.View = System.Windows.Forms.View.Details;
			this.lRooms.DoubleClick += new System.EventHandler(this.tRoom_EditItem);
			this.lRooms.SelectedIndexChanged += new System.EventHandler(this.tRoom_lRooms_SelectedIndexChanged);
			// 
			// Col1
			// 
			this.Col1.Text = "ID";
			// 
			// Col2
			// 
			this.Col2.Text = "Room Name";
			this.Col2.Width = 220;
			// 
			// Col3
			// 
			this.Col3.Text = "Users";
			// 
			// Col4
			// 
			this.Col4.Text = "Locked";
			// 
			// Col5
			// 
			this.Col5.Text = "Ext ID";
			// 
			// pnRoomBtn
			// 
			this.pnRoomBtn.Controls.AddRange(new System.Windows.Forms.Control[] {this.btnAddNew, this.btnOKRoom, this.btnDelete});
			this.pnRoomBtn.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnRoomBtn.Location = new System.Drawing.Point(0, 206);
			this.pnRoomBtn.Name = "pnRoomBtn";
			this.pnRoomBtn.Size = new System.Drawing.Size(480, 40);
			this.pnRoomBtn.TabIndex = 8;
			// 
			// btnAddNew
			// 
			this.btnAddNew.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.btnAddNew.Location = new System.Drawing.Point(48, 8);
			this.btnAddNew.Name = "btnAddNew";
			this.btnAddNew.Size = new System.Drawing.Size(96, 24);
			this.btnAddNew.TabIndex = 2;
			this.btnAddNew.Text = "&New Room";
			this.myTip.SetToolTip(this.btnAddNew, "Click to create a new chat room");
			this.btnAddNew.Click += new System.EventHandler(this.tRoom_btnAddNew_Click);
			// 
			// btnOKRoom
			// 
			this.btnOKRoom.Enabled = false;
			this.btnOKRoom.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.btnOKRoom.Location = new System.Drawing.Point(232, 8);
			this.btnOKRoom.Name = "btnOKRoom";
			this.btnOKRoom.Size = new System.Drawing.Size(96, 24);
			this.btnOKRoom.TabIndex = 3;
			this.btnOKRoom.Text = "&Edit";
			this.myTip.SetToolTip(this.btnOKRoom, "Edit selected room");
			this.btnOKRoom.Click += new System.EventHandler(this.tRoom_EditItem);
			// 
			// btnDelete
			// 
			this.btnDelete.Enabled = false;
			this.btnDelete.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.btnDelete.Location = new System.Drawing.Point(336, 8);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(96, 24);
			this.btnDelete.TabIndex = 4;
			this.btnDelete.Text = "&Delete";
			this.myTip.SetToolTip(this.btnDelete, "Delete selected room");
			this.btnDelete.Click += new System.EventHandler(this.tRoom_btnDelete_Click);
			// 
			// pLog
			// 
			this.pLog.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.lblLogUnspt,
			this.lLog,
			this.lblLogOps,
			this.btnOKLog,
			this.lblLogPath,
			this.inpLogPath,
			this.btnBrowse2});
			this.pLog.Location = new System.Drawing.Point(4, 23);
			this.pLog.Name = "pLog";
			this.pLog.Size = new System.Drawing.Size(480, 246);
			this.pLog.TabIndex = 4;
			this.pLog.Text = "Log";
			this.pLog.Visible = false;
			// 
			// lblLogUnspt
			// 
			this.lblLogUnspt.Font = new System.Drawing.Font("Verdana", 7.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.lblLogUnspt.ForeColor = System.Drawing.Color.Red;
			this.lblLogUnspt.Location = new System.Drawing.Point(8, 224);
			this.lblLogUnspt.Name = "lblLogUnspt";
			this.lblLogUnspt.Size = new System.Drawing.Size(464, 16);
			this.lblLogUnspt.TabIndex = 17;
			// 
			// lLog
			// 
			this.lLog.BackColor = System.Drawing.SystemColors.Window;
			this.lLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lLog.CheckBoxes = true;
			this.lLog.FullRowSelect = true;
			this.lLog.Location = new System.Drawing.Point(16, 72);
			this.lLog.MultiSelect = false;
			this.lLog.Name = "lLog";
			this.lLog.Size = new System.Drawing.Size(448, 104);
			this.lLog.TabIndex = 16;
			this.myTip.SetToolTip(this.lLog, "Events that engine will log");
			this.lLog.View = System.Windows.Forms.View.List;
			this.lLog.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.tLog_lLog_ItemCheck);
			// 
			// lblLogOps
			// 
			this.lblLogOps.Location = new System.Drawing.Point(16, 56);
			this.lblLogOps.Name = "lblLogOps";
			this.lblLogOps.Size = new System.Drawing.Size(192, 16);
			this.lblLogOps.TabIndex = 15;
			this.lblLogOps.Text = "Log Options";
			this.lblLogOps.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnOKLog
			// 
			this.btnOKLog.Enabled = false;
			this.btnOKLog.Location = new System.Drawing.Point(336, 192);
			this.btnOKLog.Name = "btnOKLog";
			this.btnOKLog.Size = new System.Drawing.Size(120, 24);
			this.btnOKLog.TabIndex = 11;
			this.btnOKLog.Text = "&Apply Settings";
			this.myTip.SetToolTip(this.btnOKLog, "Submit changes to engine");
			this.btnOKLog.Click += new System.EventHandler(this.tLog_btnUpdate_Click);
			// 
			// lblLogPath
			// 
			this.lblLogPath.Location = new System.Drawing.Point(16, 8);
			this.lblLogPath.Name = "lblLogPath";
			this.lblLogPath.Size = new System.Drawing.Size(192, 16);
			this.lblLogPath.TabIndex = 10;
			this.lblLogPath.Text = "Path to Save Logs";
			this.lblLogPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// inpLogPath
			// 
			this.inpLogPath.Location = new System.Drawing.Point(16, 24);
            this.inpLogPath.MaxLength = 256;
			this.inpLogPath.Name = "inpLogPath";
			this.inpLogPath.Size = new System.Drawing.Size(368, 22);
			this.inpLogPath.TabIndex = 8;
            this.inpLogPath.Text = "";
			this.myTip.SetToolTip(this.inpLogPath, "Path to a local folder where log files will be saved");
			this.inpLogPath.TextChanged += new System.EventHandler(this.tLog_inpPath_Changed);
			// 
			// btnBrowse2
			// 
			this.btnBrowse2.Location = new System.Drawing.Point(384, 24);
			this.btnBrowse2.Name = "btnBrowse2";
			this.btnBrowse2.TabIndex = 9;
			this.btnBrowse2.Text = "&Browse";
			this.btnBrowse2.Click += new System.EventHandler(this.tLog_btnBrowse2_Click);
			// 
			// pRegex
			// 
			this.pRegex.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.lblRegexUnspt,
			this.gCritical,
			this.btnOKRegex,
			this.lblRegex,
			this.gPublic,
			this.gPrivate});
			this.pRegex.Location = new System.Drawing.Point(4, 23);
			this.pRegex.Name = "pRegex";
			this.pRegex.Size = new System.Drawing.Size(480, 246);
			this.pRegex.TabIndex = 6;
			this.pRegex.Text = "Regex";
			this.pRegex.Visible = false;
			// 
			// lblRegexUnspt
			// 
			this.lblRegexUnspt.Font = new System.Drawing.Font("Verdana", 7.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.lblRegexUnspt.ForeColor = System.Drawing.Color.Red;
			this.lblRegexUnspt.Location = new System.Drawing.Point(8, 224);
			this.lblRegexUnspt.Name = "lblRegexUnspt";
			this.lblRegexUnspt.Size = new System.Drawing.Size(456, 16);
			this.lblRegexUnspt.TabIndex = 18;
			// 
			// gCritical
			// 
			this.gCritical.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.inpRegS});
			this.gCritical.Location = new System.Drawing.Point(8, 8);
			this.gCritical.Name = "gCritical";
			this.gCritical.Size = new System.Drawing.Size(304, 64);
			this.gCritical.TabIndex = 15;
			this.gCritical.TabStop = false;
			this.gCritical.Text = "Critical";
			// 
			// inpRegS
			// 
			this.inpRegS.Location = new System.Drawing.Point(8, 24);
			this.inpRegS.Name = "inpRegS";
			this.inpRegS.Size = new System.Drawing.Size(288, 22);
			this.inpRegS.TabIndex = 0;
			this.inpRegS.Text = "";
			this.myTip.SetToolTip(this.inpRegS, "Applies to all user inputs. Deny or disconnect user if matched.");
			this.inpRegS.TextChanged += new System.EventHandler(this.tRegex_TextChanged);
			// 
			// btnOKRegex
			// 
			this.btnOKRegex.Enabled = false;
			this.btnOKRegex.Location = new System.Drawing.Point(336, 192);
			this.btnOKRegex.Name = "btnOKRegex";
			this.btnOKRegex.Size = new System.Drawing.Size(120, 24);
			this.btnOKRegex.TabIndex = 3;
			this.btnOKRegex.Text = "&Apply Settings";
			this.myTip.SetToolTip(this.btnOKRegex, "Submit changes to engine");
			this.btnOKRegex.Click += new System.EventHandler(this.tRegex_btnUpdate_Click);
			this.btnOKRegex.TextChanged += new System.EventHandler(this.tRegex_btnUpdate_Click);
			// 
			// lblRegex
			// 
			this.lblRegex.Font = new System.Drawing.Font("Arial", 8.25F);
			this.lblRegex.Location = new System.Drawing.Point(336, 16);
			this.lblRegex.Name = "lblRegex";
			this.lblRegex.Size = new System.Drawing.Size(136, 152);
			this.lblRegex.TabIndex = 1;
			this.lblRegex.Text = "Engine employs regular expressions to examine user inputs, and handles them autom" +
			"atically on match.\r\n\r\nFor better performance, use regexes as less and simpler as" +
			" possible.";
			// 
			// gPublic
			// 
			this.gPublic.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.inpRegP});
			this.gPublic.Location = new System.Drawing.Point(8, 80);
			this.gPublic.Name = "gPublic";
			this.gPublic.Size = new System.Drawing.Size(304, 64);
			this.gPublic.TabIndex = 16;
			this.gPublic.TabStop = false;
			this.gPublic.Text = "Public";
			// 
			// inpRegP
			// 
			this.inpRegP.Location = new System.Drawing.Point(8, 24);
			this.inpRegP.Name = "inpRegP";
			this.inpRegP.Size = new System.Drawing.Size(288, 22);
			this.inpRegP.TabIndex = 1;
			this.inpRegP.Text = "";
			this.myTip.SetToolTip(this.inpRegP, "Applies to user nick, self-introduction and public messages. User denied or messa" +
					"ge by-passed once matched.");
			this.inpRegP.TextChanged += new System.EventHandler(this.tRegex_TextChanged);
			// 
			// gPrivate
			// 
			this.gPrivate.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.inpRegV});
			this.gPrivate.Location = new System.Drawing.Point(8, 152);
			this.gPrivate.Name = "gPrivate";
			this.gPrivate.Size = new System.Drawing.Size(304, 64);
			this.gPrivate.TabIndex = 16;
			this.gPrivate.TabStop = false;
			this.gPrivate.Text = "Private";
			// 
			// inpRegV
			// 
			this.inpRegV.Location = new System.Drawing.Point(8, 24);
			this.inpRegV.Name = "inpRegV";
			this.inpRegV.Size = new System.Drawing.Size(288, 22);
			this.inpRegV.TabIndex = 2;
			this.inpRegV.Text = "";
			this.myTip.SetToolTip(this.inpRegV, "Applies to a private channel only. Message will be by-passed if matched.");
			this.inpRegV.TextChanged += new System.EventHandler(this.tRegex_TextChanged);
			// 
			// pRedirect
			// 
			this.pRedirect.Controls.AddRange(new System.Windows.Forms.Control[] {this.pnRedirectMain, this.pnRedirectBtn});
			this.pRedirect.Location = new System.Drawing.Point(4, 23);
			this.pRedirect.Name = "pRedirect";
			this.pRedirect.Size = new System.Drawing.Size(480, 246);
			this.pRedirect.TabIndex = 5;
			this.pRedirect.Text = "Customized Page";
			this.pRedirect.Visible = false;
			// 
			// pnRedirectMain
			// 
			this.pnRedirectMain.Controls.AddRange(new System.Windows.Forms.Control[] {this.lRedirect});
			this.pnRedirectMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnRedirectMain.Name = "pnRedirectMain";
			this.pnRedirectMain.Size = new System.Drawing.Size(480, 206);
			this.pnRedirectMain.TabIndex = 3;
			// 
			// lRedirect
			// 
			this.lRedirect.AutoArrange = false;
			this.lRedirect.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lRedirect.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.ColReason, this.ColRedirect});
			this.lRedirect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lRedirect.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.lRedirect.FullRowSelect = true;
			this.lRedirect.GridLines = true;
			this.lRedirect.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lRedirect.HideSelection = false;
			this.lRedirect.MultiSelect = false;
			this.lRedirect.Name = "lRedirect";
			this.lRedirect.Size = new System.Drawing.Size(480, 206);
			this.lRedirect.TabIndex = 0;
			this.myTip.SetToolTip(this.lRedirect, "Redirect user browser to customized pages explaining why user is denied when try" +
					"ing to join a chat room.");
			this.lRedirect.View = System.Windows.Forms.View.Details;
			this.lRedirect.DoubleClick += new System.EventHandler(this.tRedirect_EditItem);
			this.lRedirect.SelectedIndexChanged += new System.EventHandler(this.tRedirect_lRedirect_SelectedIndexChanged);
			// 
			// ColReason
			// 
			this.ColReason.Text = "Error Type";
			this.ColReason.Width = 140;
			// 
			// ColRedirect
			// 
			this.ColRedirect.Text = "Customized Page (URL)";
			this.ColRedirect.Width = 340;
			// 
			// pnRedirectBtn
			// 
			this.pnRedirectBtn.Controls.AddRange(new System.Windows.Forms.Control[] {this.btnOKRedirect});
			this.pnRedirectBtn.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnRedirectBtn.Location = new System.Drawing.Point(0, 206);
			this.pnRedirectBtn.Name = "pnRedirectBtn";
			this.pnRedirectBtn.Size = new System.Drawing.Size(480, 40);
			this.pnRedirectBtn.TabIndex = 2;
			// 
			// btnOKRedirect
			// 
			this.btnOKRedirect.Location = new System.Drawing.Point(328, 8);
			this.btnOKRedirect.Name = "btnOKRedirect";
			this.btnOKRedirect.Size = new System.Drawing.Size(96, 24);
			this.btnOKRedirect.TabIndex = 1;
			this.btnOKRedirect.Text = "&Edit";
			this.myTip.SetToolTip(this.btnOKRedirect, "Edit seleted item");
			this.btnOKRedirect.Click += new System.EventHandler(this.tRedirect_EditItem);
			// 
			// myMenu
			// 
			this.myMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.mnFile, this.menuItem1});
			// 
			// mnFile
			// 
			this.mnFile.Index = 0;
			this.mnFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miEngineRestart,
			this.miEngineStop,
			this.miActivate,
			this.menuItem6,
			this.miWinSvc,
			this.miExit});
			this.mnFile.Text = "&Main";
			// 
			// miEngineRestart
			// 
			this.miEngineRestart.Enabled = false;
			this.miEngineRestart.Index = 0;
			this.miEngineRestart.Text = "&Restart Engine";
			this.miEngineRestart.Click += new System.EventHandler(this.miEngineRestart_Click);
			// 
			// miEngineStop
			// 
			this.miEngineStop.Enabled = false;
			this.miEngineStop.Index = 1;
			this.miEngineStop.Text = "&Stop Engine";
			this.miEngineStop.Click += new System.EventHandler(this.miEngineStop_Click);
			// 
			// miActivate
			// 
			this.miActivate.Enabled = false;
			this.miActivate.Index = 2;
			this.miActivate.Text = "&Activate Engine";
			this.miActivate.Click += new System.EventHandler(this.miActivate_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// miWinSvc
			// 
			this.miWinSvc.Enabled = false;
			this.miWinSvc.Index = 4;
			this.miWinSvc.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.miSvcStart, this.miSvcStop});
			this.miWinSvc.Text = "&Windows Service";
			// 
			// miSvcStart
			// 
			this.miSvcStart.Enabled = false;
			this.miSvcStart.Index = 0;
			this.miSvcStart.Text = "S&tart";
			this.miSvcStart.Click += new System.EventHandler(this.miSvcStart_Click);
			// 
			// miSvcStop
			// 
			this.miSvcStop.Enabled = false;
			this.miSvcStop.Index = 1;
			this.miSvcStop.Text = "Sto&p";
			this.miSvcStop.Click += new System.EventHandler(this.miSvcStop_Click);
			// 
			// miExit
			// 
			this.miExit.Index = 5;
			this.miExit.Shortcut = System.Windows.Forms.Shortcut.AltF4;
			this.miExit.Text = "&Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.miIndex, this.menuItem3, this.miAbout});
			this.menuItem1.Text = "&Help";
			// 
			// miIndex
			// 
			this.miIndex.Index = 0;
			this.miIndex.Shortcut = System.Windows.Forms.Shortcut.AltF1;
			this.miIndex.Text = "&Online Technical Support";
			this.miIndex.Click += new System.EventHandler(this.miIndex_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "-";
			// 
			// miAbout
			// 
			this.miAbout.Index = 2;
			this.miAbout.Text = "&About";
			this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
			// 
			// UITimer
			// 
            this.UITimer.Interval = 1000;
			this.UITimer.Tick += new System.EventHandler(this.UITimer_Tick);
			// 
			// myTip
			// 
			this.myTip.AutoPopDelay = 9000;
			this.myTip.InitialDelay = 300;
            this.myTip.ReshowDelay = 100;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(488, 293);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.tabMain, this.myStatusBar});
			this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte) (0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.myMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ElroZa Control Panel ";
			((System.ComponentModel.ISupportInitialize) (this.pnStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize) (this.pnEngineStatus)).EndInit();
			this.tabMain.ResumeLayout(false);
			this.pEngine.ResumeLayout(false);
			this.gUsers.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize) (this.inpUsers)).EndInit();
			this.gIP.ResumeLayout(false);
			this.pMember.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.pRoom.ResumeLayout(false);
			this.pnRoomMain.ResumeLayout(false);
			this.pnRoomBtn.ResumeLayout(false);
			this.pLog.ResumeLayout(false);
			this.pRegex.ResumeLayout(false);
			this.gCritical.ResumeLayout(false);
			this.gPublic.ResumeLayout(false);
			this.gPrivate.ResumeLayout(false);
			this.pRedirect.ResumeLayout(false);
			this.pnRedirectMain.ResumeLayout(false);
			this.pnRedirectBtn.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Runs on a worker thread, both at startup and again at the end of StartService,
		/// StopService and ResetEngine, so every path that changes service or engine state ends by
		/// rebuilding the proxies and reloading the UI.
		/// </summary>
		private void Init() {

			InitRemoting() ;
			// Without a configured IController URL there is nothing to check; InitFinished is then
			// never posted, so the timer stays off and the tabs stay disabled.
			if (Engine == null) return ;

			CheckService() ;

			// An engine whose service is not running is treated as unreachable by dropping the
			// proxy, because calls on it would fail anyway; a throwing Activated read means the
			// same.
			if(ServiceStarted) {
				try {
					EngineActivated = Engine.Activated ;
				} catch {
					Engine = null ;
				}
			} else {
				Engine = null ;
			}

			// show service controls if needed
			BeginInvoke(new EventHandler(InitFinished), new object[]{this, EventArgs.Empty}) ;
        }

		/// <summary>
		/// Runs on the UI thread because Init posts it with BeginInvoke. It either offers to start
		/// a stopped service or, if a proxy exists, loads all tabs and offers activation. Each
		/// prompt is guarded by its flag so it appears at most once per session even though Init
		/// repeats.
		/// </summary>
		private void InitFinished(object o, EventArgs e) {

			if( this.ServiceInstalled
				&& !this.ServiceStarted
				&& !this.StartSvcPromted ) {

				DialogResult dr = MessageBox.Show("ElroZa Engine service not running. Start it now?", "Windows Service", MessageBoxButtons.YesNo, MessageBoxIcon.Question) ;
				if(dr == DialogResult.Yes) {
					StartServiceInNewThread() ;
				}
				// Set whatever the answer so that the Init repeated after a service start or stop
				// does not ask again.
				StartSvcPromted = true ;

			} else if( this.Engine != null ) {

				ReadEngineStatus() ;
              
				if( Engine != null
					&& !EngineActivated 
					&& !ActivatePromted ) {

					ActivatePromted = true ;
					DialogResult dr = MessageBox.Show(this, "ElroZa Engine has not been activated.\r\nThe engine won't function properly before activation takes place.\r\nWould you like to activate the engine now?", "ElroZa Engine", MessageBoxButtons.YesNo, MessageBoxIcon.Question) ;
					if(dr == DialogResult.Yes) DoActivate() ;

				}
			}


			// The timer only starts here, so nothing polls the engine before the first Init has
			// finished.
			this.UITimer.Enabled = true ;
			SetStatus("Ready") ;
		}

		/// <summary>
		/// Returns without building proxies if the configuration file cannot be applied.
		/// Activator.GetObject only creates a proxy and does not contact the server, so an
		/// unreachable engine shows up later as an exception on the first real call.
		/// </summary>
		private void InitRemoting() {
           
			SetStatus("Init Remoting...") ;
			bool ok = true ;
			if(!RemotingInited) {
				try {
					RemotingConfiguration.Configure("Panel.exe.config");
					ok = true ;
				} catch {
					ok = false ;
					SetStatus("Init Remoting...Failed") ;
				}
				RemotingInited = ok ;
				if(!ok) {
					MessageBox.Show("Unable to config .Net Remoting. Please correct this error manually.", "Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
					return ;
				} 
			}
			// Short pauses let each status text stay visible long enough to be read.
			Thread.Sleep(100);

			SetStatus("Init Interface...") ;

			// 首先 query remoting configuration 以获取给定对象所使用的url
			// 然后使用该url创建可操作的实体
			WellKnownClientTypeEntry [] configs = RemotingConfiguration.GetRegisteredWellKnownClientTypes();
			string url_Engine = null ;
			string url_Member = null ;
			foreach(WellKnownClientTypeEntry entry in configs) {
				// The entries are matched on their types as written in Panel.exe.config. If one is
				// missing, its proxy stays as it was, which is null on the first run.
				if(entry.ObjectType == typeof(IController)) {
					url_Engine = entry.ObjectUrl ;
				}
				if(entry.ObjectType == typeof(IMemberService)) {
					url_Member = entry.ObjectUrl ;
				}
			}

			// A missing entry leaves the corresponding proxy unchanged and only reports the error.
			if(url_Engine == null) {
				SetStatus("Init Interface...Error") ;
				MessageBox.Show("Unable to find IController in Remoting Configurations. Please correct this error manually.", "Critical Error") ;
			} else {
				Engine = (IController) Activator.GetObject(typeof(IController), url_Engine);
			}

			if(url_Member == null) {
				SetStatus("Init Interface...Error") ;
				MessageBox.Show("Unable to find IMemberService in Remoting Configurations. Please correct this error manually.", "Critical Error") ;
			} else {
				Member = (IMemberService) Activator.GetObject(typeof(IMemberService), url_Member);
			}

			Thread.Sleep(100);
		}

		/// <summary>
		/// Sets ServiceInstalled and ServiceStarted, which the timer uses to enable the Windows
		/// Service menu items; Running is the only status counted as started, so Starting or Paused
		/// count as stopped.
		/// </summary>
		private void CheckService() {

			SetStatus("Detecting Engine...") ;

			// 走service API, 获取 service 的状态
			ServiceController tService = new ServiceController() ;
			tService.ServiceName = "ElroZaEngine" ;
			ServiceControllerStatus svc_status ;
			try {
				// The finally block closes the controller on this early-return path as well as on
				// success.
				svc_status = tService.Status ; // 会有一个get异常抛出如果service并未被安装
			} catch {
				SetStatus("Detecting Engine...Failed") ;
				MessageBox.Show(this, "Unable to detect ElroZa Engine on this server. Please reinstall the product.", "Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
				ServiceInstalled = false ;
				return ;
			} finally {
				tService.Close() ;
			}

			// Service is Available here.
			ServiceInstalled = true ;
			SetStatus("Detecting Engine...OK") ;

			if(svc_status == ServiceControllerStatus.Running) {
				// 看看engine是不是在running
				ServiceStarted = true ;
			} else {
				ServiceStarted = false;
			}
			Thread.Sleep(100);
		}

		/// <summary>
		/// Each loader also catches its own errors; whichever proxy fails is nulled and later
		/// loaders skip it because they test for null first.
		/// </summary>
		private void ReadEngineStatus() {
			if(Engine != null) {
				try {
					LoadEngine() ;
					LoadRoom() ;
					LoadRedirect() ;
					LoadRegex() ;
					LoadLog() ;
				} catch {
					Engine = null ;
				}
			}

			if(Member != null) {
				try {
					LoadMember();
				} catch {
					Member = null ;
				}
			}
		}

	//=====================================================
	#region 启动和暂停服务 以及引擎

		private void StartService() {
			// Tries up to six times, each round about one second (500 ms after Start, 500 ms
			// before the next try); errors inside a round are swallowed and simply count as not
			// yet running.
			ServiceController tService = new ServiceController() ;
			tService.ServiceName = "ElroZaEngine" ;
			bool started = false ;
			ServiceControllerStatus svc_status ;
			// The status shows a countdown from 6 to 1 so the user sees how many attempts remain.
			for(int i=6 ; i > 0; i--) {
				try {
					SetStatus("Staring Engine Service..." + i.ToString()) ;
					tService.Refresh() ;
					if(tService.Status != ServiceControllerStatus.Running) {
						tService.Start() ;
					}
					Thread.Sleep(500);

					tService.Refresh() ;
					svc_status = tService.Status ;
					if(svc_status == ServiceControllerStatus.Running) {
						started = true ;
					}
				} catch {
				}
				if(started) break ;
				Thread.Sleep(500);
			}
			tService.Close() ;

			ServiceStarted = started ;

			// After the service reports Running, waits about 3 seconds (15 steps of 200 ms, each
			// adding "..." to the status) so the engine can open its remoting endpoint before Init
			// calls it.
			if(started) {
                
				string s = "Engine Initializing..." ;
				for(int i=15; i > 0 ; i--) {
					s += "..." ;
					SetStatus(s) ;
					Thread.Sleep(200);
				}
			}
			Init() ;
		}

		/// <summary>
		/// Mirrors StartService but calls Stop only when the service reports it can stop;
		/// ServiceStarted stays true if it never reached Stopped within the six rounds.
		/// </summary>
		private void StopService() {
			ServiceController tService = new ServiceController() ;
			tService.ServiceName = "ElroZaEngine" ;
			bool stopped = false ;
			ServiceControllerStatus svc_status ;
			for(int i=6 ; i > 0; i--) {
				try {
					SetStatus("Stopping Engine Service..." + i.ToString()) ;
					tService.Refresh() ;
					if(tService.Status != ServiceControllerStatus.Stopped 
						&& tService.CanStop) {
						tService.Stop() ;
					}
					Thread.Sleep(500);

					tService.Refresh() ;

					svc_status = tService.Status ;
					if(svc_status == ServiceControllerStatus.Stopped) {
						stopped = true ;
					}
				} catch {

				}
				if(stopped) break ;
				Thread.Sleep(500);
			}
			tService.Close() ;
			ServiceStarted = !stopped ;
			Init();
		}

		/// <summary>
		/// Init is called even when Reset throws, so the proxy is rebuilt and the tabs reloaded
		/// after a failed reset as well.
		/// </summary>
		private void ResetEngine() {
			SetStatus("Restarting Engine...") ;
			if(Engine != null) {
				try {
					Engine.Reset() ;
				} catch {
					Engine = null ;
				}
                Init();
			}
		}

		/// <summary>
		/// Unlike ResetEngine, this does not rerun Init; the timer picks up the stopped state on
		/// its next tick.
		/// </summary>
		private void StopEngine() {
			SetStatus("Stopping Engine...") ;
			if(Engine != null) {
				try {
					Engine.Stop() ;
				} catch {
					Engine = null ;
				}
			}
			SetStatus("Ready") ;
		}

	#endregion
	#region 玩异步符合以上功能于新线程

		/// <summary>
		/// The four wrappers run the blocking service and engine operations on thread-pool threads
		/// so their sleeps and remoting calls do not freeze the form; they report back only through
		/// SetStatus.
		/// </summary>
		private void StartServiceInNewThread() {
			
			MethodInvoker job = new MethodInvoker(this.StartService) ;
			job.BeginInvoke(null, null) ;

		}

		private void StopServiceInNewThread() {

			MethodInvoker job = new MethodInvoker(this.StopService) ;
			job.BeginInvoke(null, null) ;

		}

		private void ResetEngineInNewThread() {

			MethodInvoker job = new MethodInvoker(this.ResetEngine) ;
			job.BeginInvoke(null, null) ;

		}

		private void StopEngineInNewThread() {

			MethodInvoker job = new MethodInvoker(this.StopEngine) ;
			job.BeginInvoke(null, null) ;

		}
		#endregion
	//========================================================

		/// <summary>
		/// 改变引擎的一般性状态，通过控件来显示的状态监测
		/// </summary>
		/// <param name="txt"></param>
		private void SetStatus(string txt) {
			object [] paramsArray = new object[] {txt};
			// Called from worker threads during Init and service control, so it posts the update
			// to the UI thread; on the UI thread it writes the panel directly.
			if(InvokeRequired) {
				BeginInvoke(new SetStatusBar(UpdateUI), paramsArray) ;
			} else {
				myStatusBar.Panels[0].Text = txt ;
			}
		}

		private delegate void SetStatusBar(string txt) ;

		// for invocation
		private void UpdateUI(string txt) {
			myStatusBar.Panels[0].Text = txt ;
		}
		
		#endregion
		#region 界面Event响应和处理
		
		/// <summary>
		/// Setting the controls fires tEngine_Changed and the check-box handlers, which enable the
		/// update button, so the button is disabled again only after all values are in place.
		/// </summary>
		private void LoadEngine() {
			if(Engine != null) {
				try {

					inpPort.Text = Engine.ListeningPort.ToString() ;

					inpIP.Items.Clear() ;
					string ip = Engine.ListeningIP ;
					if(ip == null || ip == "" || ip == "0.0.0.0") {
						ip = MainForm.IPEmpty ;
					}
					inpIP.Text = ip ;
					// Items are cleared first and the local addresses re-added, so repeated loads
					// do not pile up duplicates.
					inpIP.Items.AddRange(DetectIP()) ;
                    
					inpRoot.Text = Engine.RootDir ;

					inpUsers.Value = Engine.MaxClients ;

					cbCache.Checked = ! (Engine.CacheEnabled) ;

					cbKeepAlive.Checked = (Engine.KeepingAlive) ;

					btnOKEngine.Enabled = false ;

					WarnedCache = false ;
					WarnedConn = false ;
					
				} catch {
					Engine = null ;
				}
			}
		}

        /// <summary>
        /// Also stores the parsed value in NewPortSetting, which tEngine_btnUpdate_Click relies on
        /// after calling this. For example "8080" is stored, "abc" fails to convert and becomes 0,
        /// and "70000" is out of range; the last two return false and leave NewPortSetting
        /// unchanged.
        /// </summary>
        private bool IsPortSettingValid() {
            bool ret = false ;
            int port = 0 ;
            try {
                port = Convert.ToInt32(inpPort.Text.Trim()) ;
            } catch {
                port = 0 ;
            }
            if(port < 1 || port > 65535) {
                ret = false ;
            } else {
                ret = true ;
                NewPortSetting = port ;
            }
            return ret ;
        }


		/// <summary>
		/// Resolves the local host name and returns every address it maps to, for the IP combo
		/// list.
		/// </summary>
		private object[] DetectIP() {
			//侦测nic
			IPHostEntry ipe = Dns.Resolve(Dns.GetHostName());
			return ipe.AddressList;
		}

		private void tEngine_Changed(object sender, System.EventArgs e) {
            btnOKEngine.Enabled = true ;
            if(IsPortSettingValid()) {
                lnkRoot.Visible = true ;
                lblLinkInfo.Visible = true ;
                lnkRoot.Text = "http://" ;
				if(inpIP.Text == IPEmpty || inpIP.Text == "") {
					lnkRoot.Text += Dns.GetHostName() ;
				} else {
					lnkRoot.Text += inpIP.Text ;
				}
                lnkRoot.Text += ":" + NewPortSetting +"/";
            } else {
                lnkRoot.Visible = false ;
                lblLinkInfo.Visible = false ;
            }
		}

		private void tEngine_btnBrowse1_Click(object sender, System.EventArgs e) {
			String sPath;
			BrowseForFolderClass browser = new BrowseForFolderClass();
			sPath = browser.BrowseForFolder(""); 
			//返回值帶最後一個反斜桿
			if (sPath != null) {
				inpRoot.Text = sPath;
			}
        }

		/// <summary>
		/// Validates the port and folder before writing anything, then compares each value with the
		/// engine's current one. IP, port and user limit changes need a restart; the root folder,
		/// cache and keep-alive are written without one. Any remoting error drops the Engine proxy.
		/// </summary>
		private void tEngine_btnUpdate_Click(object sender, System.EventArgs e) {
			if(Engine == null) return ;

			bool need_restart = false ;

			string sIP = inpIP.Text ;
			int nMaxClients = (int) inpUsers.Value ;
			string sPath = inpRoot.Text.Trim() ; //ex
			// Trailing slashes are removed and the text lower-cased before comparing and storing,
			// so for example "C:\Web\" becomes "c:\web".
			string sPath_stndr = sPath.TrimEnd('/','\\').ToLower() ; //stndr

			try {
				// Must come before the port comparison below because it is what sets
				// NewPortSetting.
				if(!IsPortSettingValid()) {
					MessageBox.Show(this, "Tcp Port is invalid.\r\nPlease specify a value between 1 to 65535 which\r\nindicates a port for the engine to listen on.", "Invalid Tcp Port", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
					inpPort.Focus() ;
					return ;
				}

				if(!Directory.Exists(sPath_stndr)) {
					MessageBox.Show(this, "Local Path does not exist.\r\nPlease specify an existing local folder which\r\ncontains your web script files.", "Invalid Local Path", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
					inpRoot.Focus() ;
					return ;
				}

				// Maps the placeholder back to the any-address value that LoadEngine turned into
				// it.
				if(sIP == IPEmpty) sIP = "0.0.0.0" ;
				if(sIP != Engine.ListeningIP) {
					Engine.ListeningIP = sIP ;
					need_restart = true;
				}

				if(NewPortSetting != Engine.ListeningPort) {
					Engine.ListeningPort = NewPortSetting ;
					need_restart = true;
				}

				if(nMaxClients != Engine.MaxClients) {
					Engine.MaxClients = nMaxClients ;
					need_restart = true;
				}

				if(sPath_stndr != Engine.RootDir) {
					Engine.RootDir = sPath_stndr ;
				}

				Engine.CacheEnabled = !(this.cbCache.Checked) ;
				Engine.KeepingAlive = this.cbKeepAlive.Checked ;
                
				if(need_restart) {
					bool want_restart = true ;
					// A stopped engine is restarted without asking, since no users can be
					// disconnected.
					if(Engine.EngineRunning) {
						want_restart = (DialogResult.Yes == MessageBox.Show(this, "Settings saved. You must restart the engine for changes to take effect.\r\nAll online chatroom users will be disconnected.\r\nContinue to restart the engine?", "Restarting Engine Required", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)) ;
					}
					if(want_restart) {
						ResetEngineInNewThread() ;
					}
				}

				btnOKEngine.Enabled = false ;

			} catch {
				Engine = null ;
			}
		}

		private void tEngine_lnkRoot_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// Process.Start with a URL opens it in the default browser.
			if(lnkRoot.Visible) {
				Process.Start(lnkRoot.Text) ;
			}
		}

		private void tEngine_cbCache_CheckedChanged(object sender, System.EventArgs e) {
			btnOKEngine.Enabled = true ;
			// Warns only when cache is being disabled (box checked) and only the first time after
			// each LoadEngine.
			if(cbCache.Checked && !WarnedCache) {
				WarnedCache = true ;
				MessageBox.Show(this, "Disabling cache could severely hamper the engine's performance.\r\nDisable cache only if you are debugging server scripts.", "Cache Disabled", MessageBoxButtons.OK, MessageBoxIcon.Warning) ;
			}
        }

		private void tEngine_cbKeepAlive_CheckedChanged(object sender, System.EventArgs e) {
			btnOKEngine.Enabled = true ;
			if(cbKeepAlive.Checked && !WarnedConn) {
				WarnedConn = true ;
				MessageBox.Show(this, "Connection Keep-Alive is an HTTP 1.1 feature which could improve the engine's\r\nresponsiveness while consuming much more system resources.\r\n\r\nEnabling Connnection Keep-Alive is discouraged while supported by ElroZa.", "Connection Keep-Alive", MessageBoxButtons.OK, MessageBoxIcon.Warning) ;
			}
		}

		private void tbEngine_IPLeave(object sender, System.EventArgs e) {
			if(inpIP.Text == "") {
				inpIP.Text = MainForm.IPEmpty ;
			}
		}

		/// <summary>
		/// Refills the member list from the service's user names, all with the first image, then
		/// updates the button states.
		/// </summary>
		private void LoadMember() {
			if(Member != null) {
				try {
					StringCollection all = Member.GetUsers(-1, -1, "");

					lMembers.Items.Clear() ;
					foreach(string name in all) {
						ListViewItem item = new ListViewItem(name) ;
						item.ImageIndex = 0 ;
						lMembers.Items.Add(item) ;
					}

					RefreshMemBtns() ;
				} catch {
					Member = null ;
				}
			}
		}

		/// <summary>
		/// Without a member service every member control is disabled; otherwise edit and delete
		/// need exactly one selected name.
		/// </summary>
		private void RefreshMemBtns() {
			if(Member == null) {
				btnNewMember.Enabled = false ;
				btnDelMember.Enabled = false ;
				btnEditMember.Enabled = false ;
				lMembers.Enabled = false ;
				return ;
			}
			btnNewMember.Enabled = true ;
			lMembers.Enabled = true ;
			if(lMembers.SelectedItems.Count == 1) {
				btnDelMember.Enabled = true ;
				btnEditMember.Enabled = true ;
			} else {
				btnDelMember.Enabled = false ;
				btnEditMember.Enabled = false ;
			}
        }

		private void tMem_lMem_SelectedIndexChanged(object sender, System.EventArgs e) {
            RefreshMemBtns() ;
		}

		/// <summary>
		/// Reshows the same dialog while the chosen nick is already registered, clearing its
		/// DialogResult so it can be shown again; a new member is created only for a free nick,
		/// after which the list reloads.
		/// </summary>
		private void tMem_btnNew_Click(object sender, System.EventArgs e) {
			ProfileEdit dialog = new ProfileEdit(null, 1, 887) ;
			bool again = false ;
			do {
				again = false ;
				if(DialogResult.OK == dialog.ShowDialog()) {
					if(Member != null) {
						try {
							if(Member.UserExists(dialog.Nick)) {
								MessageBox.Show(this, "Nick already registered. Try another.", "Internal Member Service", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
								dialog.DialogResult = System.Windows.Forms.DialogResult.None ;
								again = true ;
							} else {
								Member.CreateUser(dialog.Nick, dialog.Password, dialog.Ticket, dialog.Level) ;
								LoadMember();
							}
						} catch(Exception ex) {
							Member = null;
							MessageBox.Show(this, "Unexpected error." + ex.Message, "Internal Member Service", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
						}
					} else {
						MessageBox.Show(this, "Service unreachable.", "Internal Member Service", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
					}
				}
			} while(again) ;
			dialog.Dispose() ;
		}

		/// <summary>
		/// Fetches the member's current role and status to prefill the dialog; the password is
		/// reset only when the dialog asks for it, and any remoting error drops the Member proxy.
		/// </summary>
		private void tMem_EditItem(object sender, System.EventArgs e) {
			if(Member != null && lMembers.SelectedItems.Count == 1) {
				ListViewItem item = lMembers.SelectedItems[0] ;
				bool connected  ;
				int status, role ;
				try {
					if(!Member.GetUser(item.Text, null, out connected, out status, out role)) {
						MessageBox.Show(this, "Selected profile doesn't exist.", "Internal Member Service", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
						return ;
					}
					ProfileEdit dialog = new ProfileEdit(item.Text, role, status) ;
					if(DialogResult.OK == dialog.ShowDialog()){
						Member.UpdateUser(item.Text, dialog.Ticket, dialog.Level);
						if(dialog.ResetPass) {
							Member.ResetPass(item.Text, dialog.Password) ;
						}
					}
					dialog.Dispose() ;
				} catch {
					Member = null ;
				}
			}
		}

		/// <summary>
		/// Deletes without confirmation and reloads the list afterwards.
		/// </summary>
		private void tMem_btnDel_Click(object sender, System.EventArgs e) {
			if(Member != null) {
				if(lMembers.SelectedItems.Count == 1) {
					ListViewItem item = lMembers.SelectedItems[0] ;
					try {
						Member.DeleteUser(item.Text) ;
					} catch {
						Member = null;
					}
				}
				LoadMember() ;
			}
		}

		/// <summary>
		/// Columns are ID, name, user count, "Yes" when locked (else empty), and external ID;
		/// tRoom_EditItem reads them back by these positions.
		/// </summary>
		private void LoadRoom() {
			if(Engine != null) {
				try {
					ArrayList rooms = Engine.GetRooms();

					lRooms.Items.Clear();
					foreach(Room room in rooms) {
						ListViewItem item = new ListViewItem(room.ID.ToString()) ;
						item.SubItems.Add(room.RoomName) ;
						item.SubItems.Add(room.UserCount.ToString()) ;
						if(room.IsClosed)
							item.SubItems.Add("Yes") ;
						else
							item.SubItems.Add("") ;

						item.SubItems.Add(room.ExtID.ToString());

						lRooms.Items.Add(item) ;
					}

					RefreshRoomBtns() ;
				} catch {
					Engine = null ;
				}
			}
		}

		/// <summary>
		/// Edit and delete need exactly one selected room.
		/// </summary>
		private void RefreshRoomBtns() {
			if(lRooms.SelectedItems.Count == 1) {
                btnOKRoom.Enabled = true ;
				btnDelete.Enabled = true ;
			} else {
				btnOKRoom.Enabled = false ;
                btnDelete.Enabled = false ;
			}
        }

		private void tRoom_lRooms_SelectedIndexChanged(object sender, System.EventArgs e) {
            RefreshRoomBtns() ;
		}

		/// <summary>
		/// The -1 values and null name open the dialog empty; the room is submitted only if the
		/// dialog returns OK, and the list reloads even when the call fails.
		/// </summary>
		private void tRoom_btnAddNew_Click(object sender, System.EventArgs e) {
			RoomEdit dialog = new RoomEdit(-1, -1, null, false) ;
			if(DialogResult.OK == dialog.ShowDialog()) {
				if(Engine != null) {
					try {
						Engine.AddRoom(dialog.ID, dialog.RoomName, dialog.ExtID, dialog.IsClosed);
					} catch {
						Engine = null ;
					}
				}
				LoadRoom() ;
			}
			dialog.Dispose() ;
		}

		private void tRoom_EditItem(object sender, System.EventArgs e) {
			if(lRooms.SelectedItems.Count == 1) {
				ListViewItem item = lRooms.SelectedItems[0] ;
				// Rebuilds the dialog's starting values from the selected row: column 0 ID, 4
				// external ID, 1 name, and 3 compared with "Yes" for the locked flag.
				RoomEdit dialog = new RoomEdit(Convert.ToInt32(item.Text), System.Convert.ToInt32(item.SubItems[4].Text), item.SubItems[1].Text, item.SubItems[3].Text=="Yes") ;
				if(DialogResult.OK == dialog.ShowDialog()) {
					if(Engine != null) {
						try {
							// The edited room is submitted through AddRoom with the dialog's
							// values.
							Engine.AddRoom(dialog.ID, dialog.RoomName, dialog.ExtID, dialog.IsClosed);
						} catch {
							Engine = null ;
						}
                    }
					LoadRoom() ;
				}
				dialog.Dispose();
			}
		}

		private void tRoom_btnDelete_Click(object sender, System.EventArgs e) {
			if(lRooms.SelectedItems.Count == 1) {
				ListViewItem item = lRooms.SelectedItems[0] ;
				// Asks first because deleting a room disconnects its users; the ID sent is parsed
				// from column 0.
				if(DialogResult.Yes == MessageBox.Show(this, "All users in room \"" + item.SubItems[1].Text + "\" will be disconnected from the server.\r\nAre you sure to delete the room?", "ElroZa Engine", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)) {
					if(Engine != null) {
						try {
							Engine.DeleteRoom(Convert.ToInt32(item.SubItems[0].Text));
						} catch {
							Engine = null ;
						}
					}
					LoadRoom();
				}
			}
		}
	
		/// <summary>
		/// Ten error names whose array position is the index passed to GetRedirect and SetRedirect,
		/// so the order must match the engine's numbering.
		/// </summary>
		private static readonly string [] RedirectOps = new string[]{"IPDenied", "PCDenied", "NickTooLong", "NickDenied", "IllegalInput", "RoomNotSpecified", "RoomRefusing", "VeriServerFailed", "NickDuplicated", "TooManyUsers" };

		private void LoadRedirect() {
			if(Engine != null) {
				try {
					lRedirect.Items.Clear() ;
					// The bound of 10 equals the length of RedirectOps; each row keeps its index
					// in Tag for tRedirect_EditItem.
					for(int index = 0; index < 10; index++) {
						ListViewItem item = new ListViewItem(RedirectOps[index]);
						item.Tag = index ;
						item.SubItems.Add(Engine.GetRedirect(index));
						lRedirect.Items.Add(item);
					}
					btnOKRedirect.Enabled = false ;
				} catch {
					Engine = null;
				}
			}
		}

		private void RefreshRedirectBtns() {
			if(lRedirect.SelectedItems.Count == 1) {
				btnOKRedirect.Enabled = true ;
			} else {
				btnOKRedirect.Enabled = false ;
			}
        }

		private void tRedirect_lRedirect_SelectedIndexChanged(object sender, System.EventArgs e) {
			RefreshRedirectBtns();
		}

		/// <summary>
		/// Shows the error name and current URL, then saves the new URL under the row's stored
		/// index and reloads the whole list.
		/// </summary>
		private void tRedirect_EditItem(object sender, System.EventArgs e) {
			if(lRedirect.SelectedItems.Count == 1) {
				ListViewItem item = lRedirect.SelectedItems[0] ;
				Redirect dialog = new Redirect(item.SubItems[0].Text, item.SubItems[1].Text) ;
				if(DialogResult.OK == dialog.ShowDialog()) {

					if(Engine != null) {
						try {
							Engine.SetRedirect((int)item.Tag ,dialog.NewUrl);
						} catch {
							Engine = null;
						}
                    }

					LoadRedirect();
				}
				dialog.Dispose() ;
			}
		}
		
		/// <summary>
		/// The "Personal" edition disables all three pattern boxes and shows the notice instead of
		/// loading the patterns.
		/// </summary>
		private void LoadRegex() {
			if(Engine != null) {
				try {
					if(Engine.FamilyName == "Personal") {
						lblRegexUnspt.Text = "Regex feature is not supported in " + Engine.FamilyName + " Edition." ;
						inpRegS.Enabled = false ;
						inpRegP.Enabled = false ;
						inpRegV.Enabled = false ;

					} else {
						inpRegS.Text = Engine.RegStrictly ;
						inpRegP.Text = Engine.RegPublicly ;
						inpRegV.Text = Engine.RegPrivately ;
					}
					btnOKRegex.Enabled = false ;
				} catch {
					Engine = null ;
				}
            }
		}

		private void tRegex_TextChanged(object sender, System.EventArgs e) {
			btnOKRegex.Enabled = true ;
		}

		/// <summary>
		/// Checks a pattern by running it once against a fixed sample text; a pattern that cannot
		/// be parsed throws, which is reported and returns false. Empty text is not tested and
		/// counts as valid.
		/// </summary>
		private bool ExamRegex(string type, string txt) {
			bool valid = true ;
			if(txt != "") {
				try {
					Regex.IsMatch("Test string has nothing in it !@#$%^&*()", txt, RegexOptions.IgnoreCase);
				} catch {
					MessageBox.Show(this, "Invalid " + type + " Expression detected.", "Regular Expression", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					valid = false ;
				}
			}
			return valid ;
		}

		/// <summary>
		/// All three patterns are checked before any is sent, so a bad one leaves the engine
		/// unchanged and focuses the faulty box; after saving, LoadRegex reads the values back and
		/// disables the button.
		/// </summary>
		private void tRegex_btnUpdate_Click(object sender, System.EventArgs e) {
			if(Engine != null) {

				if(!ExamRegex("Critical", inpRegS.Text)) {
					inpRegS.Focus();
					return ;
				}

				if(!ExamRegex("Public", inpRegP.Text)) {
					inpRegP.Focus();
					return ;
				}

				if(!ExamRegex("Private", inpRegV.Text)) {
					inpRegV.Focus();
					return ;
				}

				try {
					Engine.RegStrictly = inpRegS.Text ;
					Engine.RegPublicly = inpRegP.Text ;
					Engine.RegPrivately = inpRegV.Text ;
				} catch {
					Engine = null ;
				}
				LoadRegex() ;
            }
		}

		/// <summary>
		/// "Demo" and "Personal" editions disable the log controls. Otherwise each EntryType value
		/// becomes a row, checked when all its bits are in the engine's filter; for filter 0x0009
		/// EngineEvent and UserJoins are checked.
		/// </summary>
		private void LoadLog() {
			if(Engine != null) {
				try {
					if(Engine.FamilyName == "Demo" || Engine.FamilyName == "Personal") {
						lblLogUnspt.Text = "Log feature is not supported in " + Engine.FamilyName + " Edition." ;
						btnBrowse2.Enabled = false;
						inpLogPath.Enabled = false ;
						lLog.Enabled = false ;

					} else {
						inpLogPath.Text = Engine.LogDir ;
						lLog.Items.Clear();
						int filter = Engine.LogFilter ;

						foreach(int i in Enum.GetValues(typeof(EntryType))) {
							ListViewItem item = new ListViewItem(((EntryType)i).ToString());
							if((i&filter) == i) {
								item.Checked = true ;
								// Counts programmatic checks so tLog_lLog_ItemCheck can tell them
								// apart from user clicks.
								InitLogOpCnt ++;
							}
							item.Tag = i ;
							lLog.Items.Add(item);
						}
					}
					btnOKLog.Enabled = false;
				} catch {
					Engine = null ;
				}
            }
		}
		private void tLog_btnBrowse2_Click(object sender, System.EventArgs e) {
			String sPath;
			BrowseForFolderClass browser = new BrowseForFolderClass();
			sPath = browser.BrowseForFolder(""); 
			//返回值帶最後一個反斜桿
			if (sPath != null) {
				inpLogPath.Text = sPath;
			}
		}

		private void tLog_inpPath_Changed(object sender, System.EventArgs e) {
			btnOKLog.Enabled = true ;
		}

		/// <summary>
		/// While InitLogOpCnt is positive, each ItemCheck event uses up one count instead of
		/// enabling Apply; once it is zero, every check change enables the button.
		/// </summary>
		private void tLog_lLog_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
			if(InitLogOpCnt == 0) {
				btnOKLog.Enabled = true ;
			} else {
				InitLogOpCnt -- ;
			}
        }

		/// <summary>
		/// An empty path is accepted and sent as is; any other path must exist after trimming and
		/// lower-casing, like the engine root folder.
		/// </summary>
		private void tLog_btnUpdate_Click(object sender, System.EventArgs e) {
			if(Engine != null) {
				try {
					string sPath = inpLogPath.Text.Trim() ; //ex
					string path = sPath.TrimEnd('/','\\').ToLower(); //stndr
					
					if(path != "" && !Directory.Exists(path)) {
						MessageBox.Show(this, "Path does not exist.\r\nPlease specify an existing local folder to\r\nstore engine logs", "Invalid Path", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
						inpLogPath.Focus() ;
						return ;
					}

					Engine.LogDir = path;

					int newlog = 0;
					foreach(ListViewItem item in lLog.Items) {
						if(item.Checked) {
							// Flags are distinct single bits, so summing equals OR-ing; checking
							// EngineEvent and MsgEvent gives 0x0001 + 0x0080 = 0x0081.
							newlog += (int)item.Tag ;
						}
					}

					Engine.LogFilter = newlog ;
                    
					btnOKLog.Enabled = false;

				} catch {
					Engine = null ;
				}
            }
        }

		/// <summary>
		/// Polls once a second on the UI thread; a failed EngineRunning read drops the proxy, and
		/// that state drives the tab, menu and status-bar updates below.
		/// </summary>
		private void UITimer_Tick(object sender, System.EventArgs e) {

			bool isRunning = false ;
			if(Engine != null) {
				try {
					// remoting: should evrything goes like clock work 一定要脱节地考虑正常状况以外的情况
					isRunning = Engine.EngineRunning ;
				} catch {
					Engine = null ;
				}
            }
            
			if(Engine != null) {
				tabMain.Enabled = true ;

				if(isRunning) {
					miEngineRestart.Enabled = true ;
					miEngineStop.Enabled = true ;

					// Swapping between the two icons on each tick makes the engine icon blink once
					// per second while it runs.
					if(myStatusBar.Panels[1].Icon == IconRunning) {
						myStatusBar.Panels[1].Icon = IconNormal ;
					} else {
						myStatusBar.Panels[1].Icon = IconRunning ;
					}
				} else {
					miEngineRestart.Enabled = true ;
					miEngineStop.Enabled = false ;

					myStatusBar.Panels[1].Icon = IconPausing ;
				}

				if(!EngineActivated) {
					myStatusBar.Panels[1].Text = "Engine Not Activated" ;
					miActivate.Enabled = true ;
                } else {
					miActivate.Enabled = false ;
					myStatusBar.Panels[1].Text = "" ;
				}
			} else {
				tabMain.Enabled = false ;
				miActivate.Enabled = false ;
				miEngineRestart.Enabled = false ;
				miEngineStop.Enabled = false ;

				myStatusBar.Panels[1].Icon = IconError;
				myStatusBar.Panels[1].Text = "Engine Unreachable" ;
			}

            // Service menu items follow the flags from CheckService and the service start/stop
            // routines, not a live query.
            if(ServiceInstalled) {
                miWinSvc.Enabled = true ;
                if(ServiceStarted) {
					miSvcStart.Enabled = false ;
                    miSvcStop.Enabled = true ;
                } else {
                    miSvcStart.Enabled = true ;
                    miSvcStop.Enabled = false ;
                }
            } else {
                miWinSvc.Enabled = false ;
            }

		}

		/// <summary>
		/// Closes the form and ends the message loop.
		/// </summary>
		private void miExit_Click(object sender, System.EventArgs e) {
			DialogResult = DialogResult.Cancel;
            Close() ;
			Application.Exit();	
		}

		/// <summary>
		/// The dialog receives the current Engine proxy, which may be null.
		/// </summary>
		private void miAbout_Click(object sender, System.EventArgs e) {
			About about = new About(Engine);
			about.ShowDialog();
			about.Dispose();
		}

		private void miSvcStart_Click(object sender, System.EventArgs e) {
            StartServiceInNewThread() ;
		}

		private void miSvcStop_Click(object sender, System.EventArgs e) {
			// Marks the start prompt as shown so that the Init run after stopping does not offer
			// to start the service again.
			StartSvcPromted = true;
			if(WillGoOn()) StopServiceInNewThread() ;
		}

		private void miActivate_Click(object sender, System.EventArgs e) {
			DoActivate() ;
        }

		/// <summary>
		/// Reads the product serial for the activation dialog, then sends the entered code only
		/// when the dialog returns OK, the engine is not yet activated and the proxy is still
		/// there. A throwing call leaves the result false and shows the failure message.
		/// </summary>
		private void DoActivate() {
			if(Engine != null) {
				string api = null ;
				try {
					api = Engine.ProductSn ;
				} catch {
					Engine = null ;
				}
				if(api != null) {
					EActivate ea = new EActivate(api) ;
					if(DialogResult.OK == ea.ShowDialog() && !EngineActivated && Engine != null) {
						bool ret = false ;
						try {
							ret = Engine.ActivateEngine(ea.ActivationCode) ;
						} catch {
							Engine = null ;
						}
						EngineActivated = ret ;
						if(ret) {
							MessageBox.Show(this, "Engine Activated.\r\nThank you for purchasing this product.", "ElroZa Engine", MessageBoxButtons.OK, MessageBoxIcon.Information) ;
						} else {
							MessageBox.Show(this, "Activation Failed.\r\nPlease make sure you are getting the correct code for this instance of ElroZa Engine.", "ElroZa Engine", MessageBoxButtons.OK, MessageBoxIcon.Hand) ;
						}
					}
					ea.Dispose() ;
				}
			}
		}
            
		private void miIndex_Click(object sender, System.EventArgs e) {
			Process.Start("http://www.chatvendor.example/support");
        }

		/// <summary>
		/// Checks whether the engine is running first: a stopped engine is reset without asking,
		/// while a running one asks because users will be disconnected.
		/// </summary>
		private void miEngineRestart_Click(object sender, System.EventArgs e) {
			if(Engine != null) {
				bool isRunning = false ;
				try {
					isRunning = Engine.EngineRunning;
				} catch {
					Engine = null ;
				}
				if(Engine != null) {
					if(!isRunning || WillGoOn() ) ResetEngineInNewThread();
				}
			}
		}

		private void miEngineStop_Click(object sender, System.EventArgs e) {
			if(WillGoOn()) StopEngineInNewThread() ;
		}

        /// <summary>
        /// Shared confirmation for actions that disconnect every chat user; true only when the user
        /// answers Yes.
        /// </summary>
        private bool WillGoOn() {
            return DialogResult.Yes == MessageBox.Show(this, "All chatroom users will be disconnected from the server.\r\nAre you sure to continue with this operation?", "ElroZa Engine", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) ;
        }
		#endregion
	#endregion
	}
}
