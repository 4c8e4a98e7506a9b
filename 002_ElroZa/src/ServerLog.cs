/*
 * Writes tab-separated event lines to a daily log file, with a bit mask selecting which entry
 * types are written. Open closes any current file and appends to one named after today's short
 * date in the given directory. Log and Close do nothing while no writer is open, and every member
 * locks the instance.
 */
using System;
using System.IO;
using System.Net;

namespace ElroZa
{
	public class ServerLog
	{
		public enum EntryType : int
		{
			EngineEvent		= 0x01,
			SocketEvent		= 0x02,
			RoomEvent		= 0x04,
			UserJoins		= 0x08,
			UserQuits		= 0x20,
			UserCommand		= 0x40,
			MsgEvent		= 0x80,
			AdminEvent		= 0x100,
			Http200			= 0x200,
			HttpErr			= 0x400,
			UserDenied		= 0x800,
			AllEvents		= 0xffff,
		}

		public void Log(EntryType type, long ip, int vericode, string Description)
		{
			lock(this)
			{
				// An entry is written when its flag shares a bit with the filter; e.g. filter 0x0C
				// passes RoomEvent and UserJoins. Each line is flushed as soon as it is written.
				if(writer != null && (filter & (int)type) != 0)
				{
					writer.WriteLine(DateTime.Now.ToString("HH:mm:ss") + "\t" + type + "\t" + new IPAddress(ip) + "\t" + vericode + "\t" + Description);
					writer.Flush();
				}
			}
		}

		public void Close()
		{
			lock(this)
			{
				if(writer != null)
				{
					try
					{
						writer.Flush();
						writer.Close();
					}
					finally
					{
						writer = null;
					}
				}
			}
		}

		/// <summary>
		/// 打开服务器日志.
		/// </summary>
		/// <param name="rootdir">日志存放目录</param>
		public void Open( string rootdir )
		{
			lock(this)
			{
				// Close takes the same lock again, which a C# lock allows for the thread that
				// already holds it.
				Close();
				dir = rootdir;

				if(dir != null)
				{
					try
					{
						FileInfo fi = new FileInfo(Path.Combine(dir, DateTime.Now.ToShortDateString().Replace('/', '-') + ".log"));
						writer = fi.AppendText();
					}
					catch( Exception e )
					{
						System.Diagnostics.EventLog log = new System.Diagnostics.EventLog("", ".", "ElroZaServer");
						log.WriteEntry("Unable to append to server log." + e.Message, System.Diagnostics.EventLogEntryType.Error, 1);
						log.Close();
						log = null;
						writer = null;
					}
				}
			}
		}

		public string LogDir
		{
			get
			{
				string ret;

				lock(this)
				{
					ret = dir;
				}

				return ret;
			}
		}

		public int LogFilter
		{
			get
			{
				int ret;

				lock(this)
				{
					ret = filter;
				}

				return ret;
			}
			set
			{
				lock(this)
				{
					filter = value;
				}
			}
		}

		private StreamWriter writer = null;
		private string dir = null;
		private int filter = 0x0ffff;
	}
}
