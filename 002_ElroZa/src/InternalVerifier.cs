/*
 * Decides whether a user may enter a chat room by checking the member database and the current
 * user count. It returns a UserInfo, and on refusal that UserInfo has Ticket 0 and an ExtraInfo
 * message.
 */
using ElroZa.Interfaces;

namespace ElroZa
{
	/// <summary>
	/// Verifies chat users against the built-in member database.
	/// </summary>
	public class InternalVerifier : IVerifier
	{
		private const TicketOptions GuestTicket = TicketOptions.Logon | TicketOptions.ChanW | TicketOptions.ChanV | TicketOptions.ChanP;
		private const TicketOptions OpenRoomTicket = TicketOptions.NoPending;
		private const TicketOptions PriorityTicket = TicketOptions.DoorKeeper;
		private const int MaxMemberCount = 150;
		private const int MaxGuestCount = 100;

		public static bool Disabled = false;

		public UserInfo GetChatUserTicket(string username, string password, int extid, int usrcnt, bool isclosed)
		{
			UserInfo info = new UserInfo();
			MemberService service = new MemberService();

			try
			{
				bool passcorrect = false;
				int ticket = 0;
				int level = 0;

				// Members get their stored level and ticket, and CustVal is 1 for level 1 or
				// below, 2 for level 2 and 3 for level 3 and above. Unknown names enter as guests
				// while fewer than 100 users are present, with NoPending added when the room is
				// not closed.
				if(service.GetUser(username, password, out passcorrect, out ticket, out level))
				{
					if(passcorrect)
					{
						info.UserLevel = level;
						info.Ticket = (TicketOptions)ticket;
						info.CustVal = 1;

						if(level > 1)
							info.CustVal = 2;

						if(level > 2)
							info.CustVal = 3;

						// Members are refused at 150 users unless their ticket includes the
						// DoorKeeper flag.
						if(usrcnt >= MaxMemberCount && (info.Ticket & PriorityTicket) != PriorityTicket)
						{
							info.Ticket = 0;
							info.WillRedirect = false;
							info.ExtraInfo = "Room is full. Please retry later.";
						}
					}
					else
					{
						info.Ticket = 0;
						info.WillRedirect = false;
						info.ExtraInfo = "Wrong password. Please try again.";
					}
				}
				else if(usrcnt < MaxGuestCount)
				{
					info.Ticket = GuestTicket;

					if(!isclosed)
						info.Ticket |= OpenRoomTicket;
				}
				else
				{
					info.Ticket = 0;
					info.WillRedirect = false;
					info.ExtraInfo = "Specified room is too full. Please retry later.";
				}
			}
			catch
			{
				// Any exception, including GetUser throwing on a missing database connection, ends
				// in a refusal with this message.
				info.Ticket = 0;
				info.WillRedirect = false;
				info.ExtraInfo = "Internal Error. Service temporarily unavailable.";
			}

			return info;
		}
	}
}
