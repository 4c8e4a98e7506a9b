using System;
using System.Net.Sockets;
using System.Collections;

namespace ElroZa
{
	/// <summary>
	/// 内部连接点维护类，负责管理内外连接池
	/// </summary>
	public class ConnectionPointManager
	{
		public enum Status
		{
			NotUsed,
			NotSet,
			NewlySet,
			Connected,
			Pending,
			Error
		}
		Socket[] _sock;
		DateTime[] _tm;		// _tm: 变为闲置，设置, 或出错的时间
		Status[] _status;

		public ConnectionPointManager(int totalslot)
		{
			_sock = new Socket[totalslot];
			_tm = new DateTime[totalslot];
			_status = new Status[totalslot];
		}

		/// <summary>
		/// 取得已连接 Socket
		/// </summary>
		/// <param name="slot"></param>
		/// <returns></returns>
		public Socket GetConnectedSocket(int slot)
		{
			Socket rtn = null;
			lock (this)
			{
				// A newly set socket may be handed out only after its 3-second settle time has
				// passed; a connected one is handed out at once.
				if (_status[slot] == Status.Connected || (_status[slot] == Status.NewlySet && DateTime.Now > _tm[slot]))
				{
					rtn = _sock[slot];
					// Handing a socket out marks the slot Pending, so a second caller gets null
					// until ReleasePending or GetPendingSocket returns it to Connected.
					if (rtn != null)
						_status[slot] = Status.Pending;
				}
			}
			return rtn;
		}

		/// <summary>
		/// 释放延期的 Socket
		/// </summary>
		/// <param name="slot"></param>
		public void ReleasePending(int slot)
		{
			lock (this)
			{
				if (_status[slot] == Status.Pending)
					_status[slot] = Status.Connected;
			}
		}

		/// <summary>
		/// 开始写数据，释放 Socket
		/// </summary>
		/// <param name="slot"></param>
		public void SetPending(int slot)
		{
			lock (this)
			{
				if (_status[slot] == Status.Connected)
					_status[slot] = Status.Pending;
			}
		}

		/// <summary>
		/// 取得延期的 Socket
		/// </summary>
		/// <param name="slot"></param>
		/// <returns></returns>
		public Socket GetPendingSocket(int slot)
		{
			Socket sock = null;
			lock (this)
			{
				if (_status[slot] == Status.Pending)
				{
					sock = _sock[slot];
					if (sock != null)
						_status[slot] = Status.Connected;
				}
			}
			return sock;
		}

		/// <summary>
		/// ReInitializes a slot if we don't need this one anymore
		/// </summary>
		/// <param name="slot"></param>
		public void InitSlot(int slot)
		{
			lock (this)
			{
				_status[slot] = Status.NotSet;
				// NotSet slots stay held for 5 seconds before ClearTimeout frees them, so a slot
				// is not reused at once.
				_tm[slot] = DateTime.Now.AddSeconds(5);
				if (_sock[slot] != null)
				{
					// The slot is cleared in finally, so a Close that throws still leaves no stale
					// socket behind.
					try { _sock[slot].Close(); } finally { _sock[slot] = null; }
				}
			}
		}

		/// <summary>
		/// Changes an entry in the Sockets table
		/// </summary>
		/// <param name="slot"></param>
		/// <param Name="s"></param>
		public void SetSocket(int slot, Socket s)
		{
			lock (this)
			{	
				// Any previous socket in the slot is closed before the new one replaces it; the
				// slot restarts as NewlySet with a 3-second delay.
				if (_sock[slot] != null)
					_sock[slot].Close();
				_status[slot] = Status.NewlySet;
				_tm[slot] = DateTime.Now.AddSeconds(3);
				_sock[slot] = s;
			}
		}

		/// <summary>
		/// Used to detect errored sockets, and switch to a new one
		/// ('slot' specifies the slot which the error occured)
		/// </summary>
		/// <param name="slot"></param>
		public void ReportError(int slot)
		{
			lock (this)
			{
				// Only Connected or Pending slots become Error; reporting again on an Error slot
				// does not extend its 30-second hold.
				if (_status[slot] == Status.Connected || _status[slot] == Status.Pending)
				{
					_status[slot] = Status.Error;
					_tm[slot] = DateTime.Now.AddSeconds(30);
					if (_sock[slot] != null)
					{
						try { _sock[slot].Close(); } finally { _sock[slot] = null; }
					}
				}
			}
		}

		/// <summary>
		/// return all errored or unset slots whose time has expired
		/// </summary>
		/// <returns></returns>
		public ArrayList ClearTimeout()
		{
			ArrayList rtn = new ArrayList(5);
			int i;
			lock (this)
			{
				for (i=0; i< _status.Length; i++)
				{
					// Only Error and NotSet slots whose hold time has passed are returned and
					// marked NotUsed; each index is returned at most once, since it leaves those
					// states.
					if (_status[i] == Status.Error || _status[i] == Status.NotSet)
					{
						if (_tm[i] < DateTime.Now)
						{
							rtn.Add(i);
							_status[i] = Status.NotUsed;
						}
					}
				}
			}
			return rtn;
		}

		/// <summary>
		/// Removes the specified slot from use
		/// </summary>
		/// <param name="slot"></param>
		public void Close(int slot)
		{
			lock (this)
			{
				// The status is set before the socket is shut down, so the slot reads as NotUsed
				// even if Shutdown throws; a socket that the peer has dropped is still closed.
				_status[slot] = Status.NotUsed;
				if (_sock[slot] != null)
				{
					try
					{
						try { _sock[slot].Shutdown(SocketShutdown.Both); } catch (SocketException) { }
						_sock[slot].Close();
					}
					finally { _sock[slot] = null; }
				}
			}
		}

		/// <summary>
		/// Closes every socket but leaves every status and time unchanged.
		/// </summary>
		public void Close()
		{
			int i;
			lock (this)
			{
				for (i=0; i<_sock.Length; i++)
				{
					if (_sock[i] != null)
					{
						try { _sock[i].Close(); } finally { _sock[i] = null; }
					}
				}
			}
		}
	}
}
