/*
 * Holds shared building blocks for the server: a lock-protected fixed-size byte buffer, a
 * lower-cased and trimmed string paired with an expiry time, server-wide constants, and the
 * user-facing texts of the command server. SyncBuf callers append text or bytes and later drain
 * everything at once with GetBuffer, which returns a copy and empties the buffer. Every SyncBuf
 * member locks on the instance, so appends and drains from different threads don't interleave.
 */
using System;
using System.Net.Sockets;
using System.Text;
using ElroZa.Interfaces;

namespace ElroZa
{
	#region Definition of SyncBuf
 
	/// <summary>
	/// this class provides thread-safe buffer operation.
	/// </summary>
	public class SyncBuf
	{
		/// <summary>
		/// append(string content)
		/// </summary>
		/// <param name="content">string content to be delivered</param>
		public void Append( string content )
		{
			// The byte count is taken with the system default code page, the same encoding used
			// for the copy below, so the size check and the written length agree.
			int len = Encoding.Default.GetByteCount(content);
			lock(this)
			{
				// Content larger than the whole buffer is dropped silently. If it fits the
				// capacity but not the free space, the write position resets to zero and unread
				// bytes are discarded; e.g. with capacity 100, 80 bytes held and 30 arriving, the
				// buffer restarts and then holds only those 30 bytes.
				if(len <= _maxlength)
				{
					if(len > _maxlength - _len)
						_len = 0;
			
					// GetBytes returns the number of bytes it wrote, and that count advances the
					// write position.
					len = Encoding.Default.GetBytes(content, 0, content.Length, _buf, _len);
					_len += len;
				}
			}
		}

		public void Append( byte[] data )
		{
			lock(this)
			{
				// Same capacity rules as the string overload: oversized arrays are ignored, and an
				// array that would overflow the free space restarts the buffer at position zero.
				if(data.Length <= _maxlength)
				{
					if(data.Length > _maxlength - _len)
						_len = 0;
			
					data.CopyTo(_buf, _len);
					_len += data.Length;
				}
			}
		}

		/// <summary>
		/// Copies out the buffered bytes and empties the buffer inside one lock, so each byte is
		/// handed out only once; returns null rather than an empty array when nothing is buffered.
		/// </summary>
		public byte[] GetBuffer( )
		{
			byte[] ret = null;

			lock(this)
			{
				if(_len > 0)
				{
					ret = new byte[_len];
					Array.Copy(_buf, ret, _len);
					_len = 0;
				}
			}

			return ret;
		}

		public void Clear( )
		{
			lock(this) _len = 0;
		}

		public int Length
		{
			get
			{
				int ret;
				lock(this) ret = _len;
				return ret;
			}
		}

		/// <summary>
		/// _len counts the valid bytes from index 0 and is also the next write position; it stays
		/// between 0 and _maxlength.
		/// </summary>
		private byte[] _buf;
		private int _maxlength = 0;
		private int _len = 0;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="length">maximum length of buffer</param>
		public SyncBuf(int length)
		{
			_maxlength = length;
			_buf = new byte[length];
			_buf.Initialize();
		}
	}
		
	#endregion

	#region Definition of Time-out String
	
	/// <summary>
	/// record a time-out string
	/// </summary>
	public class TimeoutString
	{
		public string str;
		public DateTime timeout;
		/// <summary>
		/// The text is stored lower-cased and trimmed, so two entries that differ only in case or
		/// surrounding whitespace hold the same str; a null str throws.
		/// </summary>
		public TimeoutString(string str, DateTime timeout)
		{
			this.str = str.ToLower().Trim();
			this.timeout = timeout;
		}
	}

	#endregion

	/// <summary>
	/// Defaults set for ElroZa system
	/// </summary>
	public class ServerDefault
	{
		/// <summary>
		/// Number of days added to the current time for the expiry of the verification cookie that
		/// HttpResponse writes.
		/// </summary>
		public const int VERICODEEXPIRES = 30;
		public const string VERICODECRYPTO = "VERICODE_CRYPTO_KEY_PLACEHOLDER";
		public const int MAXCPBYTES = 9999999;
		public const int MAXNICKLENGTH = 11;
		public const int MAXINTROLENGTH = 40;
		public const int MAXCACHESIZE = 128;
		public const int ROOMSTEP = 10;
		public const string RUNTIMECONFIG = "EngineRuntime.config";
		public const string WEBROOT = @"c:\flexwebroot";
		/// <summary>
		/// File name of the member database; MemberService.InitUserDb resolves it against the
		/// application base directory.
		/// </summary>
		public const string USERDB = "Members.mdb";
		/// <summary>
		/// Event log source name registered by EngineService at construction and used by
		/// MemberService when reporting database creation errors.
		/// </summary>
		public const string EVENTLOGSOURCE = "ElroZaEngine";
	}

	/// <summary>
	/// Strings used in command server
	/// </summary>
	public class MLP
	{

		#region personal status operation

		/// <summary>
		/// Several texts in this class end with a space, a colon or a comma so that a name or value
		/// can be appended directly; the quoted status names below carry their own single quotes.
		/// </summary>
		public const string Status_Setto = "Your online status has been set to ";
		public const string Status_Away = "'Away'";
		public const string Status_Busy = "'Busy'";
		public const string Status_Normal = "'Normal'";
		public const string Status_Hidden = "'Hidden'";
		public const string Status_CannotHide = "You are not allowed to set online status as 'Hidden'";
		
		#endregion

		#region IRC profiling operation

		public const string Profile_IP_is = "IP address is ";
		public const string Profile_NotOnline = "Failure. Selected user is not online.";
		public const string Profile_NoPower = "Cannot view selected user's profile.";
		public const string Profile_PC_ID = "PC ID ";
		public const string Profile_Slot_ID = "Online ID";
		public const string Profile_Room = "Room:";
		public const string Profile_NotSpecified = "User not specified.";
		
		#endregion

		#region Searching operation

		public const string Search_NotSpecified = "Please input a nick to search for.";
		public const string Search_Found = " has been found. ";
		public const string Search_NotFound = "The following nick is not found: ";
		public const string Search_Maybe = ". Are you looking for the following nick(s) :";
		
		#endregion

		#region Waiting-room operation
		public const string Door_AlreadyLocked = "Can't lock a locked room.";
		public const string Door_LockedBy = "Room is locked by moderator ";
		public const string Door_AlreadyUnlocked = "Can't unlock an open room.";
		public const string Door_UnlockedBy = "Room is unlocked by moderator ";
		public const string Door_Allow_Wrong = "Invalid operation. Selected user is already in the room.";
		public const string Door_Deny_Wrong = "Invalid operation. Selected user is not waiting to be taken in.";
		public const string Door_Deny_You = "You are denied to access the room.";
		public const string Door_NeedtoWait = "Your access request hasn't been permitted.";
		public const string Door_PleaseWait = "Please wait for access permission.";
		
		#endregion

		#region Arbitrary listing

		public const string List_PendingUsers = "Pending Users";
		public const string List_HidingUsers = "Hiding Users";
		public const string List_Illus = "Talk-to-oneself Users";
		public const string List_Blocking = "Blocking Entries";
		public const string List_Chan_Blocking = "Channel-Blocking Entries";
		
		#endregion

		#region Room Alert

		public const string Alert_NoText = "Operation failed. No content provided.";
		public const string Alert_NoGlobal = "Operation failed. You don't have permission to send alert to all rooms.";
		
		#endregion

		#region Warning Operation

		public const string Warn_NoText = "Operation failed. No content provided.";
		public const string Warn_NotSameRoom = "Operation failed. Selected user is not in the same room.";
		public const string Warn_Sentto = "Operation succeeded. Warning has been sent to the following user: ";
		
		#endregion

		#region Trap operation

		public const string Illu_Setto = "Operation succeeded. Talk-to-oneself trap has been imposed on ";
		public const string Illu_Remove = "Operation succeeded. Talk-to-oneself trap has been removed from ";
		
		#endregion

		#region Blocking operation

		/// <summary>
		/// Blocking and kick texts are fragments: prefixes such as Blocking_IP end in '=' and
		/// Kick_Valid begins with a comma, so they are joined with values rather than shown alone.
		/// </summary>
		public const string Blocking_Valid = "Valid through ";
		public const string Blocking_Global = "All Rooms";
		public const string Blocking_Local = "Local";
		public const string Blocking_IP = "Restricted IP=";
		public const string Blocking_IP_Deny = "Denied IP=";
		public const string Blocking_Mask = "Mask=";

		public const string Kick_Operatee = "The following user is kicked out: ";
		public const string Kick_Nick = "(Nick blocked)";
		public const string Kick_Host = "(Pc blocked)";
		public const string Kick_IP = "(IP restricted)";
		public const string Kick_IP_Deny = "(IP refused)";
		public const string Kick_Valid = ", valid ";
		public const string Kick_Minute = "min";
		public const string Kick_NoLocal = "The following user is not local. To effectively block user, please block his/her channels: ";
		public const string Kick_Applied = ". Blocking measures include: ";
		
		#endregion

		#region Channel Blocking

		public const string Chan_UsrNotSpecified = "Please specify a user.";
		public const string Chan_BlockTarget = "Channel-blocking imposed on the selected user among the following channel(s): ";
		public const string Chan_UnblockTarget = "Channel-blocking canceled on the selected user among the following channel(s): ";
		public const string Chan_NoOp = "No channel-blocking actions taken against user ";
		public const string Chan_Global = "Global Channel";
		public const string Chan_Public = "Room Channel";
		public const string Chan_Private = "Private Channel";
		public const string Chan_GM = "Help Channel";
		public const string Chan_NoPermit = "Sorry, you are not allowed to send a message via this channel.";
		public const string Chan_NoGM = "Sorry, you can't send a message via this channel to ";
		public const string Chan_NotOnline = "The user whom you are sending a message to is not online: ";
		public const string Chan_OutDoor = "The user whom you are sending a message to is waiting for access permission and can't receive any message.";
		
		#endregion
		
		#region Common Error Message

		public const string Operatee_NotLocal = "Operation failed. Selected user is not local.";
		public const string Operatee_NotOnline = "Operation failed. Selected user is not online.";
		/// <summary>
		/// Power_NotEnough and Level_NotEnough hold identical text, so the message alone doesn't
		/// tell which check refused the operation.
		/// </summary>
		public const string Power_NotEnough = "You don't have required permission on this operation.";
		public const string Level_NotEnough = "You don't have required permission on this operation.";

		#endregion
	}
}
