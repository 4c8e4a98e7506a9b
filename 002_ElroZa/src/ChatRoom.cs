using ElroZa.Interfaces;

namespace ElroZa
{
	/// <summary>
	/// 聊天环境类，记录聊天环境相关信息和状态
	/// </summary>
	public class ChatRoom
	{
		/// <summary>
		/// Sentinel meaning no room id is set yet; the engine assigns the real id.
		/// </summary>
		public const int c_InvalidRoom = -1;	// no room id is set, must be assign by engine

		public string RoomName;		// 环境名称
		public bool IsClosed;		// 是否关闭，关闭后将不维持持久连接
		public int CurrentClients = 0;	// 当前聊天人数
		public int ExternalID = 0;		// 对应的外部ID

		public TimeoutInt64Collection RestrictedIPs = new TimeoutInt64Collection();	// 受限IP
		public TimeoutInt64Collection BannedIDs = new TimeoutInt64Collection();			// 受限用户 ID
		public TimeoutStringCollection BannedNames = new TimeoutStringCollection();		// 受限昵称
		public TimeoutStringCollection BChanG = new TimeoutStringCollection();			// 黑名单_显示广播
		public TimeoutStringCollection BChanW = new TimeoutStringCollection();			// 黑名单_文字聊天
		public TimeoutStringCollection BChanP = new TimeoutStringCollection();			// 黑名单_语音聊天
		public TimeoutStringCollection BChanV = new TimeoutStringCollection();			// 黑名单_视频聊天

		/// <summary>
		/// 聊天环境初始化
		/// </summary>
		/// <param name="roomname">环境名称</param>
		/// <param name="isclosed">是否关闭</param>
		/// <param name="extid">对应的外部ID</param>
		public ChatRoom(string roomname, bool isclosed, int extid)
		{
			// CurrentClients starts at zero and the ban lists start empty; ExternalID is kept as
			// given, with no check.
			RoomName = roomname; IsClosed = isclosed; ExternalID = extid;
		}

		/// <summary>
		/// 是否是合法客户端（未被限制）
		/// </summary>
		/// <returns>是否合法</returns>
		public bool IsLegal(string nickname, long cid, long ip)
		{
			// A client is refused if any one of address, account id or nickname is currently
			// banned; the other blacklists are not consulted here.
			return !(RestrictedIPs.Match(ip) || BannedIDs.Match(cid) || BannedNames.Match(nickname));
		}
	}
}
