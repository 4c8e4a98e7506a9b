using System.Data;
using System.Security.Cryptography;
using System.Text;
using ElroZa.Interfaces;

namespace ElroZa
{
	/// <summary>
	/// 聊天用户类，记录聊天用户相关信息和状态
	/// </summary>
	public class ChatUser
	{
		public enum ClientStatus
		{
			Normal,
			Away,
			Busy,
			Hidden
		}
		public int VeriCode;		// 验证号
		/// <summary>
		/// Stays -1 until a room is assigned; the constructor always overwrites it with the given
		/// roomid.
		/// </summary>
		public int Roomid = ChatRoom.c_InvalidRoom;		// 对话室ID
		public long IP;				// IP 地址
		public string ClientKey;	// 密钥
		public string Nickname;	// 昵称
		public string SelfIntro;	// 个性签名
		public string Password;	// 密码
		public TicketOptions Ticket;	// 选项标志
		public int CustVal;			// 自定义值（客户端扩充值）
		public int Level;			// 用户级别值
		public ClientStatus myStatus = ClientStatus.Normal; // 客户状态
		public bool InIllusion = false;		// 是否在幻境状态
		public bool Allowed = true;			// 是否被允许登录

		/// <summary>
		/// 聊天用户初始化
		/// </summary>
		/// <param name="vericode">验证号</param>
		/// <param Name="roomid">聊天环境ID</param>
		/// <param name="nickname">聊天昵称</param>
		/// <param name="selfintro">个性签名</param>
		public ChatUser(int vericode, TicketOptions ticket, int level, int custval, long ip, int roomid, string nickname, string selfintro)
		{
			// The access key is 23 random bytes, each mapped by 65 + b % 25 to 'A'..'Y'; for
			// example 200 becomes 65 + 0 = 'A' and 24 becomes 'Y', so 'Z' never occurs.
			byte[] bits = new byte[23];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(bits);
			for (int i=0; i<bits.Length; i++) bits[i]	= (byte)(65 + bits[i] % 25);

			VeriCode	= vericode;
			// Every byte is below 128 after the mapping, so ASCII decoding gives exactly one
			// character per byte.
			ClientKey	= Encoding.ASCII.GetString(bits);
			Roomid		= roomid;
			Nickname	= nickname;
			SelfIntro	= selfintro;
			Ticket		= ticket;
			IP			= ip;
			CustVal		= custval;
			Level		= level;
		}
	}
}
