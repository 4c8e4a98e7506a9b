/*
 * Two serializable data holders: Room, filled entirely by its constructor, and UserInfo, which
 * pairs a TicketOptions flag set with a level, extra values and a redirect flag.
 */
using System;

namespace ElroZa.Interfaces
{
	[Serializable]
	public class Room
	{
		public int ID;
		public string RoomName;
		public bool IsClosed;
		public int UserCount;
		public int ExtID;
		public Room(int id,string name,bool isclosed,int count,int extid)
		{
			ID = id;
			RoomName = name;
			IsClosed = isclosed;
			UserCount = count;
			ExtID = extid;
		}
	}
	[Serializable]
	public class UserInfo
	{
		public TicketOptions Ticket;
		public int UserLevel;
		public int CustVal;
		public string ExtraInfo;
		public bool WillRedirect = false;
	}
}
