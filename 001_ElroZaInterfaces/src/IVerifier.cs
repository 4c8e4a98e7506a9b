/*
 * Combinable bit flags for a user's ticket, and an IVerifier contract that turns credentials and
 * room context into a UserInfo holding those flags.
 */
namespace ElroZa.Interfaces
{
	#region TicketOptions
	/// <summary>
	/// Each member is a distinct power of two, so values combine with | and are tested with &amp;;
	/// bit 21 has no member.
	/// </summary>
	public enum TicketOptions
	{
		None = 0,
		Logon = 1,
		NoPending = 1 << 1,
		ChanW = 1 << 2,
		HandleW = 1 << 3,
		ChanV = 1 << 4,
		ChanP = 1 << 5,
		ChanG = 1 << 6,
		ChanS = 1 << 7,
		Replace = 1 << 8,
		Hide = 1 << 9,
		DoorKeeper = 1 << 10,
		Ban = 1 << 11,
		SysAlert = 1 << 12,
		SysWarn = 1 << 13,
		DenyChan = 1 << 14,
		MakeIllu = 1 << 15,
		DenyName = 1 << 16,
		RestrictIP = 1 << 17,
		DenyHost = 1 << 18,
		DenyIP = 1 << 19,
		FingerUser = 1 << 20,
		ViewHiding = 1 << 22,
		GloCtrl = 1 << 23
	}
	#endregion

	public interface IVerifier
	{
		/// <summary>
		/// The last three arguments match the ExtID, UserCount and IsClosed fields of Room.
		/// </summary>
		UserInfo GetChatUserTicket(string username,string password,int extid,int usrcnt,bool isclosed);
	}
}
