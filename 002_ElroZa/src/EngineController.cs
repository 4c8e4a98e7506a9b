using System;
using System.Collections;
using ElroZa.Interfaces;

namespace ElroZa
{
	/// <summary>
	/// A remote access controller
	/// </summary>
	public class EngineController :  MarshalByRefObject, IController
	{
        /// <summary>
        /// Static, so every controller instance shares one flag whatever object a remote call
        /// reaches.
        /// </summary>
        static bool m_ResetRequired = false;
        public bool ResetRequired
        {
            get { return m_ResetRequired; }
        }

        /// <summary>
        /// The flag is cleared only after StartService returns; if it throws, the flag stays set.
        /// </summary>
        public void Reset()
		{
			Engine.StartService();
			m_ResetRequired = false;
		}

		public void Stop()
		{
			Engine.StopService();
			m_ResetRequired = false;
		}

		// Room operations
		public void AddRoom(int id, string dispName, int extID, bool isclosed)
		{
			Engine.CreateRoom(id, dispName, extID, isclosed);
		}

		public void DeleteRoom(int id)
		{
			Engine.DeleteRoom(id);
		}

		// Properties
		public int ListeningPort
		{
			// A new port or address takes effect only after Reset, so the setter only raises the
			// flag.
			set { m_ResetRequired = true; Engine.ListeningPort = value; }
			get { return Engine.ListeningPort; }
		}

		public string ListeningIP
		{
			set { m_ResetRequired = true; Engine.ListeningIP = value; }
			get { return Engine.ListeningIP; }
		}

		public string RootDir
		{
			set { Engine.fcm.SetRootDir(value); }
			get { return Engine.fcm.RootDir; }
		}

		public string LogDir
		{
			set { Engine.sLog.Open(value); }
			get { return Engine.sLog.LogDir; }
		}

		public int MaxClients
		{
			// Unlike the port, this does not raise the reset flag.
			set { Engine.MaxClients = value; }
			get { return Engine.MaxClients; }
		}

		public int LogFilter
		{
			// A new log filter also raises the reset flag.
			set { m_ResetRequired = true; Engine.sLog.LogFilter = value; }
			get { return Engine.sLog.LogFilter; }
		}

		public string RegStrictly
		{
			set { Engine.RegStrictly = value; }
			get { return Engine.RegStrictly; }
		}

		public string RegPrivately
		{
			set { Engine.RegPrivately = value; }
			get { return Engine.RegPrivately; }
		}

		public string RegPublicly
		{
			set { Engine.RegPublicly = value; }
			get { return Engine.RegPublicly; }
		}

		public ArrayList GetRooms()
		{
			return Engine.EnumRoom();
		}

		public bool EngineRunning
		{
			get { return Engine.IsEngineRunning; }
		}

		public Version EngineVersion
		{
			get { return Engine.GetVersion(); }
		}

		public string GetRedirect(int id)
		{
			// Out-of-range ids return null on get and are ignored on set, never throwing.
			if (id >= 0 && id < Engine.RedirectUrls.Length)
				return Engine.RedirectUrls[id];
			return null;
		}

		public void SetRedirect(int id, string url)
		{
			if (id >= 0 && id < Engine.RedirectUrls.Length)
				Engine.RedirectUrls[id] = url;
		}

		public bool CacheEnabled
		{
			get { return Engine.fcm.EnableCache; }
			set { Engine.fcm.EnableCache = value; }
		}

		public bool KeepingAlive
		{
			get { return Engine.KeepAlive;}
			set { Engine.KeepAlive = value; }
		}

		public void SendNotice(int roomid, bool isalert, String content)
		{
			Engine.SendNotice(roomid, isalert, content);
		}

		public String FamilyName
		{
			get { return Engine.MyFamily; }
		}

		public bool ActivateEngine(String sn)
		{
			// The flag is raised only when SetSn accepts the serial number.
			bool rtn = Engine.SetSn(sn);
			if (rtn) m_ResetRequired = true;
			return rtn;
		}

		public String ProductSn
		{
			get { return Engine.myProductSn; }
		}

		public bool Activated
		{
			get { return Engine.Activated; }
		}

		public int MaxClientsSupported
		{
			get { return Engine.MaxClientsSupported; }
		}
	}
}
