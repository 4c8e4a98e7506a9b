/*
 * Serves one HTTP exchange at a time on an accepted socket, asynchronously. ReadRequest starts a
 * receive; RecvCallback gathers text until the header end and any POST body arrive, fills an
 * HttpRequest and raises ReadCompleted with a new HttpResponse. The handler answers through Write
 * or Redirect, which send header and body in one buffer, and SendCallBack then raises
 * WriteCompleted or, with no subscriber, reads the next request or closes. Close acts only once,
 * via mCleared, and raises SockClosedHandler; ExtractSocket detaches the socket without closing it
 * or raising that event.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;

namespace ElroZa
{
	public class HttpSocket
	{
		private Socket mSock=null;
		private HttpRequest request=null;
		private HttpResponse response=null;

		private bool mCleared=false;

		private const int IN_BUFFER_SIZE=1024;
		/// <summary>
		/// Counts characters of header and body together; a longer request closes the connection.
		/// </summary>
		private const int MAX_REQUEST_LEN=1024;	//HTTP Request Total Length
		private const string CRLF="\r\n";
		private const int RECEIVE_TIMEOUT=5000;
		private const int SEND_TIMEOUT=5000;

		private byte[] inbuf=new byte[IN_BUFFER_SIZE];
		private byte[] outbuf=null;
		private StringBuilder rawdata=new StringBuilder(512);
		private int bytesExpected=0;
		private long mRemoteIP=0;
		private int mClientID=Engine.c_NoSlot;
		private bool willcontinue=false;

		public HttpSocket(Socket s)
		{
			mSock=s;
			mCleared=false;

			mRemoteIP=((IPEndPoint)mSock.RemoteEndPoint).Address.Address;
		}

		public void ReadRequest()
		{
			if(mCleared)
				return;

			// A true result from the IPChecker handler rejects the client.
			if(OnIPCheck())
			{
				Close();
				return;
			}

			// Resets per-request state so a kept-alive connection can read its next request.
			request=null;
			bytesExpected=0;
			rawdata.Remove(0,rawdata.Length);
			
			try
			{
				mSock.SetSocketOption(
					SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,RECEIVE_TIMEOUT);
				TimeReceive(mSock.BeginReceive(inbuf,0,IN_BUFFER_SIZE,SocketFlags.None,new AsyncCallback(RecvCallback),this));
			}
			catch
			{
				Close();
			}
		}

		/// <summary>
		/// Sends the pending response header followed by content in one send, or content alone once
		/// the header is gone; clearing response means the header goes out only once and Redirect
		/// afterwards throws. Null content with no header pending throws.
		/// </summary>
		public void Write(byte[] content)
		{
			if(content==null)
			{
				if(response!=null)
				{
					// WillKeepAlive is captured now because response is dropped before the send
					// completes.
					willcontinue=response.WillKeepAlive ;

					outbuf=response.GetBytesArray();
					response=null;
				}
				else
				{
					throw new Exception("Trying to send null byte to remote client.");
				}
			}
			else 
			{
				if(response!=null)
				{
					willcontinue=response.WillKeepAlive ;
					
					byte[] buf=response.GetBytesArray();
					outbuf=new byte[buf.Length + content.Length];
					buf.CopyTo(outbuf,0);
					content.CopyTo(outbuf,buf.Length);

					buf=null;
					content=null;
					response=null;
				}
				else
				{
					outbuf=content;
				}
			}
		
			try
			{
				mSock.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.SendTimeout,SEND_TIMEOUT);
				mSock.BeginSend(outbuf,0,outbuf.Length,SocketFlags.None,new AsyncCallback(SendCallBack),this);
			}
			catch
			{
				Close();
			}
		}

		public void Redirect(Engine.RedirectTargets t)
		{
			if(response == null)
			{
				throw new Exception("Redirection fails after response header has been sent.");
			}

			// DefaultErrPrompts is indexed by the same target value, so its order must follow
			// RedirectTargets; a target without a configured URL gets its built-in message with a
			// 200.
			if(Engine.RedirectUrls[(int)t]!=null && Engine.RedirectUrls[(int)t]!="")
			{
				response.ResponseCode=HttpResponse.Code302;
				response.Location=Engine.RedirectUrls[(int)t];

				Write(null);
			}
			else
			{
				response.ResponseCode=HttpResponse.Code200;
				response.ContentLength=DefaultErrPrompts[(int)t].Length;
				Write(DefaultErrPrompts[(int)t]);
			}
		}

		public void Redirect(string t)
		{
			if(response == null)
			{
				throw new Exception("Redirection fails after response header has been sent.");
			}

			if(t!=null)
			{
				response.ResponseCode=HttpResponse.Code302;
				response.Location=t;

				Write(null);
			}
			else
			{
				// With no URL the reply is a bare 500 header.
				response.ResponseCode=HttpResponse.Code500;
				Write(null);
			}
		}

		/// <summary>
		/// The receive timeout does not apply to an asynchronous receive, so a receive still
		/// pending after RECEIVE_TIMEOUT closes the socket, and RecvCallback then closes this.
		/// </summary>
		private void TimeReceive(IAsyncResult ar)
		{
			ThreadPool.RegisterWaitForSingleObject(ar.AsyncWaitHandle,new WaitOrTimerCallback(RecvTimedOut),mSock,RECEIVE_TIMEOUT,true);
		}

		/// <summary>
		/// Registered with executeOnlyOnce true; when the receive completes first, timedOut is
		/// false and the socket is left alone.
		/// </summary>
		private static void RecvTimedOut(object sock,bool timedOut)
		{
			if(timedOut)
				((Socket)sock).Close();
		}

		private void RecvCallback(IAsyncResult ar)
		{
			int bytesRead=0;
			HttpSocket x=(HttpSocket)ar.AsyncState;
			
			try
			{
				// EndReceive failing, as after the timeout closes the socket, or returning 0 when
				// the peer has closed, ends the connection.
				bytesRead= x.mSock.EndReceive(ar);
			}
			catch
			{
				bytesRead=0;
			}

			if(bytesRead<=0)
			{
				x.Close();
				return ;
			}

			if(x.mCleared)
			{
				return;
			}

			x.rawdata.Append(Encoding.Default.GetString(x.inbuf,0,bytesRead));

			if(x.rawdata.Length >MAX_REQUEST_LEN)
			{
				x.Close();
				return ;
			}
			
			int startpoint=x.rawdata.ToString().IndexOf(HttpSocket.CRLF+HttpSocket.CRLF); //\r\n\r\n

			bool continueRead=false;

			// Read more while the header end is missing and no length is known, or while the body
			// is shorter than Content-Length.
			if((x.bytesExpected==0 && startpoint<0) 
				|| ( x.bytesExpected>0 &&  x.rawdata.Length < x.bytesExpected))
			{
				continueRead=true;
			}
			else
			{
				// request is null only on the first pass; later passes only wait for the body.
				if(x.request==null)
				{
					x.request=new HttpRequest();

					string requestline=x.rawdata.ToString(0,startpoint);
					requestline=requestline.Replace("\r","");

					string[] lines=requestline.Split('\n');
		
					if(lines[0].StartsWith("GET ")
						|| lines[0].StartsWith("POST "))
					{
						string[] rows=lines[0].Split(' ');
						x.request.Method=rows[0];
						
						// The query string is dropped; only a POST body fills RequestForm.
						int i=rows[1].IndexOf('?');
						
						if(i>-1)
							x.request.RequestPath=rows[1].Substring(0,i).ToLower();
						else
							x.request.RequestPath=rows[1].ToLower();


						for(int j=1;j<lines.Length ;j++)
						{
							int delimiter=lines[j].IndexOf(':');
							// delimiter>1 skips lines whose header name is shorter than two
							// characters.
							if(delimiter>1)
							{
								string val1=lines[j].Substring(0,delimiter).ToLower();
								string val2=lines[j].Substring(delimiter+1).Trim();
								switch(String.Intern(val1))
								{
									case "if-modified-since":
										try
										{
											x.request.IfModSince =DateTime.Parse(val2).ToUniversalTime();
										}
										catch
										{
											x.request.IfModSince=DateTime.MinValue;
										}
										break;
									case "content-length":
										try
										{
											x.bytesExpected=Convert.ToInt32(val2);
										}
										catch
										{
											x.bytesExpected=0;
										}
										break;
									case "cookie":
										x.request.Cookies=val2;
										break;
									case "connection":
										// Only the value keep-alive, in any letter case, sets
										// KeepAlive.
										x.request.KeepAlive=(val2.ToLower()=="keep-alive");
										break;
									default:
										break;
								}
							}
						}

						if(x.request.Method=="POST" && x.bytesExpected >0)
						{
							// Removing startpoint+4 characters, the header and its blank line,
							// leaves only body in rawdata. With a 200-character header and
							// Content-Length 30, a first 210-character read leaves 10, so reading
							// continues until 30 are held.
							x.rawdata.Remove(0,startpoint+4);
							if(x.rawdata.Length < x.bytesExpected)
							{
								continueRead=true;
							}
						}
					}
					else
					{
						x.Close();						
						return ;
					}
				}
			}

			if(continueRead)
			{
				try
				{
					x.mSock.SetSocketOption(
						SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,RECEIVE_TIMEOUT);
					TimeReceive(x.mSock.BeginReceive(inbuf,0,IN_BUFFER_SIZE,SocketFlags.None,new AsyncCallback(RecvCallback),this));
				}
				catch
				{
					Close();
				}
				return;
			}

			if(x.request.Method=="POST")
			{
				x.request.RequestForm.Add( ParseRequestString(x.rawdata.ToString()));
			}

			x.OnReadCompleted();
		}

		/// <summary>
		/// Splits on &amp; then =, URL-decodes each value with Encoding.Default and trims it; keys
		/// are not decoded. a=1&amp;b=x%20y&amp;c gives a=1 and b=x y; c, having no =, is dropped,
		/// and a value holding = keeps only its text before it.
		/// </summary>
		public static NameValueCollection ParseRequestString(string strRequest)
		{
			NameValueCollection all_data=new NameValueCollection(5);
			
			if(strRequest!=null && strRequest.Length >0)
			{
				foreach(string strRow in strRequest.Split('&'))
				{
					string[] Value=strRow.Split('=');
					if(Value.Length>1)
						all_data.Add(Value[0],HttpUtility.UrlDecode(Value[1],Encoding.Default).Trim());
				}
			}
		
			return all_data;
		}

		/// <summary>
		/// Reads the two &amp;-separated parts of the session cookie as client id and key, so a
		/// value 12&amp;abc gives 12 and abc; the last matching cookie wins, and a non-numeric id
		/// resets both to their defaults.
		/// </summary>
		public void ParseSession(out  int clientid,out string clientkey)
		{
			clientid=Engine.c_NoSlot;
			clientkey=null;

			if(request==null)
				throw new Exception("Remote request is null");

			if(request.Cookies!=null)
			{
				foreach(string val1 in request.Cookies.Split(';'))
				{
					string[] val2=val1.Split('=');
					val2[0]=val2[0].Trim();

					if(val2[0]=="FlexEngineSession" && val2.Length ==2)
					{
						string[] val3=val2[1].Split('&');
						if(val3.Length ==2)
						{
							clientkey=val3[1].Trim();
							try
							{
								clientid=Convert.ToInt32(val3[0]);
							}
							catch
							{
								clientid=Engine.c_NoSlot;
								clientkey=null;
							}
						}
					}
				}
			}
		}

		//-1...unavailabel
		// 0...invalid;
		public int ParseVeriCode()
		{
			int retv=HttpRequest.UNAVAILABLE;
			if(request==null)
				throw new Exception("Remote request is null");

			if(request.Cookies!=null)
			{
				foreach(string val1 in request.Cookies.Split(';'))
				{
					string[] val2=val1.Split('=');
					val2[0]=val2[0].Trim();

					if(val2[0]=="ElroZa" && val2.Length ==2)
					{
						string[] val3=val2[1].Split('&');
						if(val3.Length ==2)
						{
							string id_str=val3[0].Trim();
							try
							{
								// The id part is hex, so 1a gives 26; it counts only if the check
								// part equals IDProcessor.ComputeID of the id text. An id that
								// parses to 0 equals INVALIDVERICODE and so reads as invalid.
								retv=Convert.ToInt32(id_str,16);
							}
							catch
							{
								retv=HttpRequest.INVALIDVERICODE;
							}

							if(retv!=HttpRequest.INVALIDVERICODE && IDProcessor.ComputeID(id_str)!=val3[1].Trim())
							{
								retv=HttpRequest.INVALIDVERICODE;
							}
						}
					}
				}
			}

			return retv;
		}

		/// <summary>
		/// One message per RedirectTargets value, sent by Redirect when no URL is configured for
		/// that target.
		/// </summary>
		private static readonly byte[][] DefaultErrPrompts=new byte[][]
				{
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Access Temporarily Denied.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Access Temporarily Denied.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Nickname Too Long.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Access Temporarily Denied.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Access Temporarily Denied.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Chatroom to enter not specified or inexists.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Access Temporarily Denied.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Verification server down. Please try later.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>Same nickname logged on. Please choose a new one.</b></font>"),
					Encoding.Default.GetBytes("<font face=Verdana size=2 color=navy><b>No room available for new users. Please try laster.</b></font>"),
				};

		public event ReadCompletedHandler ReadCompleted;
		public event WriteCompletedHandler WriteCompleted;
		public event IPChecker IPChecker;
		public event SocketClosedHandler SockClosedHandler;

		/// <summary>
		/// mSock is cleared before clear() runs, so the socket stays open for the caller while this
		/// object ignores late callbacks; SockClosedHandler is not raised.
		/// </summary>
		public Socket ExtractSocket()
		{
			Socket s=mSock;
			mSock=null;

			clear();

			return s;
		}


		private void clear()
		{
			mCleared=true;
			outbuf=null;
			response=null;
			request=null;

			if(mSock!=null)
			{
				try
				{
					mSock.Shutdown(SocketShutdown.Both);
				}
				catch
				{
					// a socket that the peer has reset or that has timed out cannot be shut down
				}
				finally
				{
					mSock.Close();
					mSock=null;
				}
			}
		}

		public void Close()
		{
			if(!mCleared)
			{
				clear();

				OnSocketClosed();
			}
		}

		protected virtual void OnReadCompleted()
		{
			if(ReadCompleted!=null)
			{
				// The response is created before the handler runs so it can set headers and call
				// Write; with no handler the connection closes.
				response=new HttpResponse();

				ReadCompleted(this);
			}
			else
			{
				Close();
			}
		}

		protected virtual void OnWriteCompleted()
		{
			if(WriteCompleted !=null)
			{
				WriteCompleted(this);
			}
			else
			{
				if(willcontinue)
				{
					ReadRequest();
				}
				else
				{
					Close();
				}
			}
		}
		
		protected virtual bool OnIPCheck()
		{
			bool retv=false;
			
			IPCheckEventArgs e=new IPCheckEventArgs(mRemoteIP);

			if(IPChecker!=null)
			{
				retv=IPChecker(this,e);
			}
			
			return retv;
		}

		protected virtual void OnSocketClosed()
		{
			if(SockClosedHandler!=null)
			{
				SockClosedHandler(this);
			}
		}

		private void SendCallBack(IAsyncResult ar)
		{
			// The length is taken before outbuf is released; a send shorter than it, or a failed
			// EndSend, closes the connection without retrying.
			int total=outbuf.Length;
			outbuf=null;

			int bytesSent=0;
			HttpSocket x=(HttpSocket)ar.AsyncState;
			
			try
			{
				bytesSent= x.mSock.EndSend(ar);
			}
			catch
			{
				bytesSent=0;
			}

			if(bytesSent<total)
			{
				x.Close();
				return;
			}

			if(x.mCleared)
			{
				return;
			}

			x.OnWriteCompleted();
		}

		public int ClientID
		{
			get
			{
				return mClientID;
			}
			set
			{
				mClientID=value;
			}
		}

		public HttpRequest RequestHead
		{
			get
			{
				return request;
			}
		}

		public HttpResponse ResponseHead
		{
			get
			{
				return response;
			}
		}

		public long RemoteIP
		{
			get
			{
				return mRemoteIP;
			}
		}
		

		/// <summary>
		/// Reflects WillKeepAlive of the last response sent, not the request's Connection header.
		/// </summary>
		public bool KeepAlive
		{
			get
			{
				return willcontinue;
			}
		}
	}

	public class ReadCompletedEventArgs : EventArgs
	{
		readonly private HttpRequest request;

		public ReadCompletedEventArgs(HttpRequest r)
		{
			request=r;
		}

		public HttpRequest Request
		{
			get
			{
				return request;
			}
		}
	}

	/// <summary>
	/// Carries the client address, in the long form taken in the HttpSocket constructor, to the
	/// IPChecker handler.
	/// </summary>
	public class IPCheckEventArgs : EventArgs
	{
		readonly private long ip;	

		public IPCheckEventArgs(long r)
		{
			ip=r;
		}

		public long IPAddress
		{
			get
			{
				return ip;
			}
		}		
	}
}
