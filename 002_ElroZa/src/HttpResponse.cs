/*
 * Builds the header block of an HTTP/1.1 response from values set through its properties. A caller
 * sets status, length, cookies and connection mode, then calls GetBytesArray to get the bytes that
 * precede the body. Unset fields are left out, except the status line, which defaults to 200 OK.
 */
using System;
using System.Text;
using System.Globalization;
using System.Net.Sockets;

namespace ElroZa
{	
	/// <summary>
	/// Http Response Header Generator
	/// </summary>
	public class HttpResponse
	{
		// status codes & shortmesg
		public const string Code200 = "200 OK";
		public const string Code204 = "204 No Content";
		public const string Code302 = "302 Moved Temporarily";
		public const string Code304 = "304 Not Modified";
		public const string Code404 = "404 Not Found";
		public const string Code500 = "500 Internal Error";

		private string mCode   = null;
		private int mLen       = 0;
		private DateTime mLastModi = DateTime.MinValue;
		private string mSession = null;
		private int mID = 0;
		private bool mAlive = false;
		private string mLocation = null;

		/// <summary>
		/// Builds the HTTP response header.
		/// </summary>
		/// <returns>binary buffer containing response header</returns>
		public byte[] GetBytesArray()
		{
			DateTime now =  DateTime.UtcNow; 
			StringBuilder sb = new StringBuilder(200);
			sb.Append("HTTP/1.1 ");
			sb.Append((mCode == null)? Code200 : mCode);
			sb.Append("\r\n");
			sb.Append("Server: ElroZa-Server/2.0\r\nMIME-version: 1.0\r\n");
			// The date is taken from UTC and formatted with the invariant culture and a literal
			// GMT suffix, so day and month names stay in English whatever the server locale.
			sb.Append("Date: "+ now.ToString("ddd, dd MMM yyyy HH:mm:ss G\\MT", DateTimeFormatInfo.InvariantInfo) + "\r\n");

			// MinValue means the field is not set, so no Last-modified line is written.
			if(DateTime.MinValue != mLastModi)
			{
				sb.Append("Last-modified: ");
				sb.Append(mLastModi.ToString("ddd, dd MMM yyyy HH:mm:ss G\\MT", DateTimeFormatInfo.InvariantInfo));
				sb.Append("\r\n");
			}

			if(null != mSession)
			{
				sb.Append("Set-cookie: ");
				sb.Append(mSession);
				sb.Append("\r\n");
			}

			if(null != mLocation)
			{
				sb.Append("Location: ");
				sb.Append(mLocation);
				sb.Append("\r\n");
			}

			// A nonzero VeriCode adds a second cookie: the code in lowercase hex, an ampersand,
			// and IDProcessor.ComputeID of that hex string, expiring VERICODEEXPIRES days after
			// now; e.g. 255 is written as ff& followed by the ComputeID result for ff.
			if(0 != mID)
			{
				string ids = mID.ToString("x");
				sb.Append("Set-cookie: ElroZa=");
				sb.Append(ids);
				sb.Append("&");
				sb.Append(IDProcessor.ComputeID(ids));
				sb.Append("; expires=");
				sb.Append(now.AddDays(ServerDefault.VERICODEEXPIRES).ToString("ddd, dd-MMM-yyyy HH:mm:ss G\\MT", DateTimeFormatInfo.InvariantInfo));
				sb.Append("; path=/\r\n");
			}

			// Content-length is written even when it is 0, and the header ends with an empty line.
			sb.Append("Content-length: ");
			sb.Append(mLen);
			sb.Append("\r\n");
			sb.Append("Connection: ");
			sb.Append(mAlive? "Keep-Alive" : "close");
			sb.Append("\r\n\r\n");
			return Encoding.Default.GetBytes(sb.ToString());
		}

		public string Location
		{
			get
			{
				return mLocation;
			}
			set
			{
				mLocation = value;
			}
		}

		public int ContentLength
		{
			get
			{
				return mLen;
			}
			set
			{
				mLen = value;
			}
		}

		public string ResponseCode
		{
			get
			{
				return mCode;
			}
			set
			{
				mCode = value;
			}
		}

		public DateTime LastModified
		{
			get
			{
				return mLastModi;
			}
			set
			{
				mLastModi = value;
			}
		}

		public string CookieSession
		{
			get
			{
				return mSession;
			}
			set
			{
				mSession = value;
			}
		}

		public int VeriCode
		{
			get
			{
				return mID;
			}
			set
			{
				mID = value;
			}
		}

		public bool WillKeepAlive
		{
			get
			{
				return mAlive;
			}
			set
			{
				mAlive = value;
			}
		}
	}

}
