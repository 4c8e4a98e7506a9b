/*
 * Runs a browser-based chat server. A listener thread accepts TCP connections, and each parsed
 * request reaches ReadCompleted, which either runs a command or speech posted to a .ccmd path, or
 * serves a cached file or an expanded template, including the logon item that gives a user a slot.
 * One slot index is shared by myClients, the gob output buffers and the ConnectionPointManager.
 * Senders append rendered script packs to gob, and gobWorker pushes them every 300 ms onto the
 * socket that WriteCompleted kept after a ReceiveMessages page. SyncRoot guards clients, rooms and
 * slots, while StatusSync guards the engine state. StartService must run ResetEngine before the
 * listener thread starts; StopEngine releases the listener through allDone, clears every user and
 * saves the runtime configuration.
 */
namespace ElroZa
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.Remoting;
	using System.IO;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Diagnostics;
	using System.Reflection;
	using System.Threading;
	using System.Xml;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Web;

	/// <summary>
	/// All state is static and shared by every request and worker thread, so a process holds one
	/// engine.
	/// </summary>
	public class Engine
	{
		/// <summary>
		/// Unsignalled while the listener runs. StartListening blocks on it after arming the first
		/// accept, and StopEngine sets it so the listener thread closes its socket and finishes.
		/// </summary>
		private static ManualResetEvent allDone = new ManualResetEvent(false);

        /// <summary>
        /// Sentinel slot index returned by FindClient and used for "no target" in routing and slot
        /// allocation.
        /// </summary>
        public const int c_NoSlot = -1;

		/// <summary>
		/// Rooms indexed by room id; a null entry is a free id. Starts with ten entries, and
		/// CreateRoom replaces the array with a larger one under SyncRoot when every entry is used.
		/// </summary>
		private static ChatRoom[] myRooms = new ChatRoom[10];
        /// <summary>
        /// Logon verifier chosen by ResetEngine: either an InternalVerifier or a remoting proxy
        /// found through Engine.exe.config. LogonCheck asks it for a ticket on each new logon.
        /// </summary>
        private static ElroZa.Interfaces.IVerifier rcs = null;
		/// <summary>
		/// Guards myClients, myRooms and cpm slot changes. Command handling, speech delivery,
		/// logon, template rendering and the periodic timeout sweep all take it.
		/// </summary>
		private static object  SyncRoot=new object();
		/// <summary>
		/// Guards only myStatus, so status checks from socket callbacks never wait on SyncRoot.
		/// </summary>
		private static object  StatusSync=new object();
		private static EngineStatus myStatus=EngineStatus.Stopped;

		/// <summary>
		/// Counter that issues PC IDs to browsers that send none. It is incremented with
		/// Interlocked and saved in the runtime config, so IDs keep growing across restarts.
		/// </summary>
		private static int NextCID=0;
		/// <summary>
		/// Set as soon as LoadConfig starts, so the file is parsed once per process. StopEngine
		/// saves the config only when this is set.
		/// </summary>
		private static bool ConfigRead=false;
		/// <summary>
		/// True once remoting configuration succeeded. InitRemoting sets it back to false after six
		/// failed attempts, so the next ResetEngine tries again.
		/// </summary>
		private static bool RemotingInited=false;
		/// <summary>
		/// Result of the last ResetEngine. StartListening refuses to start and reports Stopped when
		/// it is false.
		/// </summary>
		private static bool ServerInited=false;

		/// <summary>
		/// Engine-wide IP entries with expiry and hex mask. RefusedIPs is checked by OnIPCheck for
		/// every incoming connection and filled by the ban command's /b switch; RestrictedIPs is
		/// filled by its /r switch.
		/// </summary>
		private static TimeoutInt64Collection RefusedIPs=new TimeoutInt64Collection();
		private static TimeoutInt64Collection RestrictedIPs=new TimeoutInt64Collection();
		/// <summary>
		/// PC IDs refused at logon; LogonCheck tests them before the nickname.
		/// </summary>
		private static TimeoutInt64Collection BannedIDs=new TimeoutInt64Collection();	
		/// <summary>
		/// Nicknames refused at logon, matched after the nickname is sanitized and encoded.
		/// </summary>
		private static TimeoutStringCollection BannedNames=new TimeoutStringCollection();

		/// <summary>
		/// Engine-wide channel blocks keyed by nickname: G for the global channel (4), W for help
		/// (2), P for room (1) and V for private (0). Each ChatRoom holds its own lists with the
		/// same names for room-local blocks.
		/// </summary>
		private static TimeoutStringCollection  BChanG=new TimeoutStringCollection();	
		private static TimeoutStringCollection	BChanW=new TimeoutStringCollection();	
		private static TimeoutStringCollection	BChanP=new TimeoutStringCollection();	
		private static TimeoutStringCollection	BChanV=new TimeoutStringCollection();

		/// <summary>
		/// Splits a command post into the word after "//" and the remainder; Singleline lets the
		/// arguments span line breaks. "//ban /m:30 /n" gives cmd "ban" and args " /m:30 /n".
		/// </summary>
		private static Regex rInsSplit=new Regex(@"//(?<cmd>\w+)\b(?<args>.*)",RegexOptions.Compiled|RegexOptions.Singleline);
		/// <summary>
		/// Reads single-letter switches in three forms, tried in order: /x:"quoted text", /x:word
		/// and a bare /x. For ' /t:"hi all" /g' it yields t="hi all" and g with an empty value,
		/// which is why handlers test flags with != null rather than by value.
		/// </summary>
		private static Regex rArgParse=new Regex(@"/(?<name>\w):""(?<val>.*?)""|/(?<name>\w):(?<val>\w+)\b|/(?<name>\w)\b",RegexOptions.Compiled|RegexOptions.Singleline);

        /// <summary>
        /// Ten logon redirect URLs loaded from the LogonRedirect config element and written back by
        /// SaveConfig. Entries may stay null.
        /// </summary>
        public static string[] RedirectUrls=new string[10];	
		/// <summary>
		/// Serves files from the web root and returns compiled templates that ReadCompleted
		/// expands. The root folder and caching come from the runtime config.
		/// </summary>
		public static FileCacheManager fcm=new FileCacheManager();

		/// <summary>
		/// When config enables it, each response follows the request's own keep-alive choice.
		/// Otherwise the response default is left as it is.
		/// </summary>
		public  static bool KeepAlive=false;
		
		/// <summary>
		/// Port bound by StartListening. A port of 0 or above 65535 makes ResetEngine fail, and an
		/// unreadable config value becomes 0.
		/// </summary>
		public	static int ListeningPort=3864;
		public	static string ListeningIP="0.0.0.0";
		/// <summary>
		/// Number of user slots; it sizes myClients, gob and cpm. ResetEngine and SaveConfig set it
		/// to 20 whatever the config says, and the arrays exist only after ResetEngine.
		/// </summary>
		public  static int MaxClients=21;

		public  static ServerLog sLog=new ServerLog();
		

		/// <summary>
		/// Serial text placed in the script that is sent to each user right after logon.
		/// </summary>
		public	static readonly string myProductSn="4-0306-02";
		public  static bool Activated=true;
		public	static string MyFamily="Demo";

        /// <summary>
        /// Fixed at 20, the same figure ResetEngine assigns to MaxClients.
        /// </summary>
        public static int MaxClientsSupported
        {
            get {
                return 20;
            }   
        }
		/// <summary>
		/// Read from the MySn config element and written back unchanged by SaveConfig.
		/// </summary>
		private static string mySn=null;

		/// <summary>
		/// Each of the three filter patterns has its own reader/writer lock, so many message checks
		/// can read a pattern while a setter replaces it exclusively.
		/// </summary>
		private static ReaderWriterLock ml_rs=new ReaderWriterLock();
		private static Regex mrs=null;
		/// <summary>
		/// Pattern text whose match on a message traps the sender in talk-to-oneself mode. Setting
		/// null or empty removes the filter; any other value is compiled as a case-insensitive
		/// Regex. The getter returns null when no pattern is set.
		/// </summary>
		public	static string RegStrictly
		{
			get 
			{
				if( mrs!=null)
				{
					ml_rs.AcquireReaderLock(-1);
					string str=mrs.ToString();
					ml_rs.ReleaseReaderLock();
					return str;
				}
				return null;
			}

			set
			{
				ml_rs.AcquireWriterLock(-1);
				if( value==null || value=="")
				{
					mrs=null;
				}
				else
					mrs=new Regex(value,RegexOptions.IgnoreCase|RegexOptions.Compiled);
				ml_rs.ReleaseWriterLock();
			}
		}
	
		/// <summary>
		/// Returns true when no strict pattern is set or the text does not match it. With the
		/// pattern "spam", the text "SPAM here" matches because of IgnoreCase, so the result is
		/// false.
		/// </summary>
		private static bool IsSLegal(string txt)
		{
			bool ret=true;
			ml_rs.AcquireReaderLock(-1);
			if( mrs!=null)
			{
				ret=!mrs.IsMatch( txt );
			}
			ml_rs.ReleaseReaderLock();
			return ret;
		}

		private static ReaderWriterLock ml_rv=new ReaderWriterLock();
		private static Regex mrv=null;		
		/// <summary>
		/// Pattern applied to speech on every filtered channel, the private one included. A match
		/// stops the message from reaching anyone but its sender. The null and empty rule is the
		/// same as for RegStrictly.
		/// </summary>
		public	static string RegPrivately
		{
			get 
			{
				if( mrv!=null)
				{
					ml_rv.AcquireReaderLock(-1);
					string str=mrv.ToString();
					ml_rv.ReleaseReaderLock();
					return str;
				}
				return null;
			}

			set
			{
				ml_rv.AcquireWriterLock(-1);
				if( value==null || value=="")
				{
					mrv=null;
				}
				else
					mrv=new Regex(value,RegexOptions.IgnoreCase|RegexOptions.Compiled);
				ml_rv.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True when no private pattern is set or the text does not match it.
		/// </summary>
		private static bool IsVLegal(string txt)
		{
			bool ret=true;
			ml_rv.AcquireReaderLock(-1);
			if( mrv!=null)
			{
				ret=!mrv.IsMatch( txt );
			}
			ml_rv.ReleaseReaderLock();
			return ret;
		}

		private static ReaderWriterLock ml_rp=new ReaderWriterLock();
		private static Regex mrp=null;		
		/// <summary>
		/// Pattern applied only to channels other than private (chan not 0). A match stops delivery
		/// the same way as RegPrivately.
		/// </summary>
		public	static string RegPublicly
		{
			get 
			{
				if( mrp!=null)
				{
					ml_rp.AcquireReaderLock(-1);
					string str=mrp.ToString();
					ml_rp.ReleaseReaderLock();
					return str;
				}
				return null;
			}

			set
			{
				ml_rp.AcquireWriterLock(-1);
				if( value==null || value=="")
				{
					mrp=null;
				}
				else
					mrp=new Regex(value,RegexOptions.IgnoreCase|RegexOptions.Compiled);
				ml_rp.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// True when no public pattern is set or the text does not match it.
		/// </summary>
		private static bool IsPLegal(string txt)
		{
			bool ret=true;
			ml_rp.AcquireReaderLock(-1);
			if( mrp!=null)
			{
				ret=!mrp.IsMatch( txt );
			}
			ml_rp.ReleaseReaderLock();
			return ret;
		}
		
		/// <summary>
		/// Thread running StartListening. StopEngine waits up to five seconds for it to end.
		/// </summary>
		private static Thread mLisThread;
		/// <summary>
		/// User in each slot; null means free. The slot index is also the client id in the session
		/// cookie and the index into gob and cpm.
		/// </summary>
		private static ChatUser[] myClients;
		/// <summary>
		/// Per-slot outgoing buffers. Senders append rendered packs, and gobWorker sends the
		/// buffered bytes on the slot's socket.
		/// </summary>
		private static SyncBuf[] gob=null;
		/// <summary>
		/// Tracks each slot's push socket, pending sends, reported errors and timeouts.
		/// </summary>
		private static ConnectionPointManager cpm=null;
		#region The main thread

		/// <summary>
		/// Period in milliseconds of OnlineCheck; its first run comes 5 seconds after the listener
		/// starts.
		/// </summary>
		private const int ONLINE_CHECK_CYCLE=30000;
		/// <summary>
		/// Counts OnlineCheck runs. On the 21st run the notice script is broadcast and the count
		/// restarts at zero.
		/// </summary>
		private static int dlcount=0;
		/// <summary>
		/// Timer callback that keeps push connections active and reaps dead slots. It broadcasts a
		/// Sync pack to every user, pending ones included, and every 21st call it also broadcasts
		/// the notice script, sleeping 500 ms after each broadcast. Under SyncRoot it then clears
		/// each slot that cpm reports as timed out, with a public leave notice.
		/// GC.GetTotalMemory(true) forces a full collection before the callback returns.
		/// </summary>
		private static void OnlineCheck(object state)
		{
			// Skips the run if the engine left Running between ticks; the timer itself is disposed
			// only when the listener thread finishes.
			if( !IsEngineRunning )
				return;

			string str;
			str=RenderPack(PackType.Sync,"","","",0,0,0);
			SendtoSysChan(-1, str,true);
			str=null;

			Thread.Sleep(500);
			dlcount++;
			if( dlcount>20 )
			{
				dlcount=0;
				str="<script>alert('Chat room powered by a free demo edition of ElroZa 2.0\\n\\rVisit http://www.elroza.com for the latest versions.');</script>";
				SendtoSysChan(-1, str,true);
				str=null;
				Thread.Sleep(500);
			}

			lock(SyncRoot)
			{
				ArrayList al=cpm.ClearTimeout();
				for(int i=0;i<al.Count;i++)
				{
					ClearClient((int)al[i],true);
				}
				GC.GetTotalMemory(true);
			}
		}

 
		/// <summary>
		/// Completes a BeginSend issued by gobWorker; the slot index travels as AsyncState. If cpm
		/// holds no pending socket for the slot, the result is ignored. A failing EndSend is
		/// reported to cpm for that slot.
		/// </summary>
		private static void gobSendCallBack(IAsyncResult ar)
		{
			int cid=(int)ar.AsyncState;
			Socket nsock=cpm.GetPendingSocket(cid);
			
			if(nsock!=null)
			{
				try
				{
					nsock.EndSend(ar);
				}
				catch
				{
					cpm.ReportError(cid);
				}
				ar=null;
			}
		}

		/// <summary>
		/// Output pump that runs while the engine is Running. Each pass visits every slot with a
		/// connected socket: an empty buffer releases the slot's pending state in cpm, otherwise
		/// the buffered bytes are pushed with BeginSend, using the slot index as state. A failure
		/// to start the send is reported to cpm. Passes are 300 ms apart, so messages to one user
		/// are batched over that window.
		/// </summary>
		private static void gobWorker()
		{
			while( IsEngineRunning )
			{
				for(int i=0;i<MaxClients;i++)
				{
					Socket nsock=cpm.GetConnectedSocket(i);
					if(	nsock!=null )
					{
						if( gob[i].Length==0 )
						{
							cpm.ReleasePending(i);
						}
						else
						{
							byte[] buf=gob[i].GetBuffer();
							if( buf!=null && buf.Length>0 )
							{
								try
								{
									nsock.BeginSend(buf,0,buf.Length,SocketFlags.None,new AsyncCallback(gobSendCallBack), i);
								}
								catch
								{
									cpm.ReportError(i);
								}
								buf=null;
								nsock=null;
							}							
						}					
					}
				}
				Thread.Sleep(300);
			}
		}

		/// <summary>
		/// Body of the listener thread. It marks the engine Running, starts the OnlineCheck timer
		/// and the gobWorker thread, binds ListeningIP:ListeningPort with a backlog of 100, arms
		/// the first accept, then blocks on allDone. When StopEngine signals, it moves to Stopping,
		/// closes the listener and waits a second. A setup failure is written to the Windows event
		/// log. In every case it disposes the timer and ends in Stopped, which also ends
		/// gobWorker's loop.
		/// </summary>
		private static void StartListening()
		{
			if( !ServerInited )
			{
				SetEngineStatus(EngineStatus.Stopped);
				return;
			}

			SetEngineStatus(EngineStatus.Running);
	
			Timer tmOnline=new Timer(new TimerCallback(OnlineCheck),null,5000,ONLINE_CHECK_CYCLE);
			
				
			Thread thGob=new Thread(new ThreadStart(gobWorker));
			thGob.Start();
		
			Socket listener=null;
			try
			{
				// Dns.Resolve returns the address list for the configured text. Only its first
				// entry is bound, and the socket is created for IPv4.
				IPHostEntry ipHostInfo = Dns.Resolve(ListeningIP);	
				IPAddress ipAddress = ipHostInfo.AddressList[0];
				IPEndPoint localEndPoint = new IPEndPoint(ipAddress, ListeningPort);

				sLog.Log(ServerLog.EntryType.EngineEvent,localEndPoint.Address.Address,0,"Starting Server");

				listener = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp );
					

				listener.Bind(localEndPoint);
				listener.Listen(100);
                				
				allDone.Reset();

				listener.BeginAccept( new AsyncCallback(AcceptCallback),listener );

				// Blocks here until StopEngine sets allDone; accepted connections are handled on
				// callback threads in the meantime.
				allDone.WaitOne();

				SetEngineStatus(EngineStatus.Stopping);

				listener.Close();
				Thread.Sleep(1000);//give time other threads to quit


				listener=null;	
			}
			catch(Exception e)
			{
				if(listener!=null)
					listener.Close();
				EventLog log=new EventLog("",".",ServerDefault.EVENTLOGSOURCE);
				log.WriteEntry(e.Message,EventLogEntryType.Error,1);
				log.Close();
				log=null;
			} 
			tmOnline.Dispose();
			tmOnline=null;
			sLog.Log(ServerLog.EntryType.EngineEvent,0,0,"Stopping Listening Thread");
			SetEngineStatus(EngineStatus.Stopped);
		}
		#endregion


		/// <summary>
		/// Handles one accepted connection and re-arms the accept for the next one. A failed
		/// EndAccept leaves handler null. Once the engine is no longer Running, the new socket is
		/// shut down and no further accept is issued, which ends the accept chain. Re-arming comes
		/// before the new socket is set up, and a failure to re-arm is ignored. The socket is
		/// wrapped in an HttpSocket whose IP check and read/write completion events lead back into
		/// this class, and its first request read starts.
		/// </summary>
		private static void AcceptCallback(IAsyncResult ar)
		{
			Socket listener = (Socket) ar.AsyncState;
			Socket handler=null;
			try
			{
				handler = listener.EndAccept(ar);
			}
			catch
			{
				handler=null;
			}

			if( !IsEngineRunning )
			{
                ClearSocket(handler);
				return;
			}

			try
			{
				listener.BeginAccept(new AsyncCallback(AcceptCallback),listener);
			}
			catch
			{

			}

			if( handler!=null)		
			{
				HttpSocket hs=new HttpSocket(handler);
				hs.IPChecker+=new IPChecker(OnIPCheck);
				hs.ReadCompleted+=new ReadCompletedHandler(ReadCompleted);
				hs.WriteCompleted+=new WriteCompletedHandler(WriteCompleted);
				hs.ReadRequest();
			}
		}

		/// <summary>
		/// Dispatches one parsed HTTP request. For paths ending in .ccmd, the body form field is
		/// either a command (it starts with "//") or speech, and both get a 204 with no body
		/// because replies travel through the user's push stream. Any other path is served from fcm
		/// as a 404, a 304, a raw file or an expanded template. Template items can read the
		/// session, render room and user data, and perform the logon that creates a slot and sets
		/// the session cookie.
		/// </summary>
		private static void ReadCompleted(HttpSocket sender)
		{
			HttpRequest req=sender.RequestHead;
			HttpResponse res=sender.ResponseHead;

			// Keep-alive is honoured only when config enables it; otherwise the response default
			// is kept.
			if( KeepAlive )
			{
				res.WillKeepAlive=req.KeepAlive;
			}

			if( req.RequestPath.EndsWith(".ccmd") )
			{
				if( req.RequestForm["body"]!=null && req.RequestForm["body"].Length>0 )
				{
					// attempt to send message, check session cookie
					int cid;
					string key;
					// Reads the session cookie into a slot id and a key. IsCookieValid checks them
					// later, under SyncRoot, against the key stored for that slot.
					sender.ParseSession(out cid,out key);
					if( req.RequestForm["body"].StartsWith(@"//") )
					{
						if( rInsSplit.IsMatch( req.RequestForm["body"] ) )
						{
							// cmd is the word after "//" and ins holds the switches; switch names
							// are lowercased as they are added. A body such as "//xyz" with no
							// switches leaves args empty.
							string cmd=rInsSplit.Match( req.RequestForm["body"] ).Result("${cmd}");
							string ins=rInsSplit.Match( req.RequestForm["body"] ).Result("${args}");
							NameValueCollection args=new NameValueCollection(5);
							if(ins!="")
							{
								MatchCollection mc=rArgParse.Matches( ins );
								for( int i=0;i<mc.Count;i++)
								{
									args.Add(mc[i].Result("${name}").ToLower(),mc[i].Result("${val}"));
								}
							}
							ins=null;
						
							// instructions
							lock(SyncRoot)
							{
								// Invalid or stale sessions are ignored silently, and the request
								// still gets its 204.
								if( IsCookieValid(cid,key) )
								{								
									// check permission
									sLog.Log(ServerLog.EntryType.UserCommand,sender.RemoteIP,myClients[cid].VeriCode,myClients[cid].Nickname+"::"+req.RequestForm["body"]);
									// notifyroom appends a call that makes the sender's page
									// reload its user list. publicly sends the result to every
									// admitted user in all rooms instead of only to the sender.
									bool notifyroom=false;
									bool publicly=false;
									string result=null;
									switch( cmd )
									{
										// Sets the status: /b busy, /a away, /h hidden, checked in
										// that order so the first flag found wins; no flag
										// restores Normal. Hidden needs the Hide ticket bit, and a
										// refusal leaves the status unchanged and triggers no list
										// reload.
										case "status":
											if( args["b"]!=null )
											{
												// set as busy
												myClients[cid].myStatus=ChatUser.ClientStatus.Busy;
												result=RenderPack(PackType.Notice,"Your online status has been set to 'Busy'","","",0,0,0);
												notifyroom=true;
												break;
											}
											if( args["a"]!=null )
											{
												// set as away
												myClients[cid].myStatus=ChatUser.ClientStatus.Away;
												result=RenderPack(PackType.Notice,"Your online status has been set to 'Away'","","",0,0,0);
												notifyroom=true;
												break;
											}
											if( args["h"]!=null)
											{
												if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.Hide) == ElroZa.Interfaces.TicketOptions.Hide )
												{
													// set as hidden
												myClients[cid].myStatus=ChatUser.ClientStatus.Hidden;
												result=RenderPack(PackType.Notice,"Your online status has been set to 'Hidden'","","",0,0,0);
												notifyroom=true;
												break;											
												}
												result=RenderPack(PackType.Notice,"You are not allowed to set online status as 'Hidden'","","",0,0,0);
												break;
											}
											// default:set as normal
											
											myClients[cid].myStatus=ChatUser.ClientStatus.Normal;
											result=RenderPack(PackType.Notice,"Your online status has been set to 'Normal'","","",0,0,0);
											notifyroom=true;
											break;
										// Echoes the caller's own remote address. IPEndPoint turns
										// the stored numeric address into dotted text.
										case "me":
											// ip address
											result=RenderPack(PackType.UserInfo, "IP address is "+new IPEndPoint(sender.RemoteIP,0).Address.ToString(), myClients[cid].Nickname,"", 0,0,0);
											break;
										case "view":
											// view
											string tar=req.RequestForm["tar"];
											if( tar!=null && tar!="")
											{
												// user specified
												int target=FindClient(tar);
												if( target==c_NoSlot)
												{
													result=RenderPack(PackType.Notice,"Failure. Selected user is not online.", "", "",0,0,0);
													break;
												}
												if( ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.FingerUser) !=ElroZa.Interfaces.TicketOptions.FingerUser) &&((myClients[target].Ticket & ElroZa.Interfaces.TicketOptions.FingerUser) ==ElroZa.Interfaces.TicketOptions.FingerUser) ||
													((myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.FingerUser) ==ElroZa.Interfaces.TicketOptions.FingerUser) && ((myClients[target].Ticket & ElroZa.Interfaces.TicketOptions.FingerUser) ==ElroZa.Interfaces.TicketOptions.FingerUser) && myClients[cid].Level < myClients[target].Level )
												{
													result=RenderPack(PackType.Notice,"Cannot view selected user's profile.", "", "",0,0,0);
													break;
												}

												string ip=new IPEndPoint(myClients[target].IP,0).Address.ToString();
												if( ((myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.FingerUser) !=ElroZa.Interfaces.TicketOptions.FingerUser) )
												{
													// filter IP address.
													ip=ip.Substring(0,ip.IndexOf(".",ip.IndexOf(".")+1))+".*.*";
												}
												else
													ip=ip+" PC ID "+myClients[target].VeriCode+"]&nbsp;   [Online ID="+target+"]";

												result=RenderPack(PackType.UserInfo, "Room:"+myRooms[myClients[target].Roomid].RoomName+"&nbsp; IP address is "+ip, tar,"",0,0,0);
												break;
											}
											result=RenderPack(PackType.Notice,"User not specified.", "", "",0,0,0);
											break;
										// Looks up /t case-insensitively after trimming. An exact
										// match reports that user; otherwise every online nickname
										// containing the text is listed, separated by spaces.
										// /t:ann finds "Ann" exactly, or suggests "Joanne Annie"
										// when no exact "ann" is online.
										case "search":
											// search
                                            if (args["t"] == null || args["t"] == "")
                                            {
                                                result = RenderPack(PackType.Notice, "Please input a nick to search for.", "", "", 0, 0, 0);
                                                break;
                                            }
                                            string toseek = args["t"].ToLower().Trim();
                                            int id = c_NoSlot;
                                            for (int i = 0; i < Engine.MaxClients; i++)
                                            {
                                                if (myClients[i] != null && myClients[i].Nickname.ToLower() == toseek)
                                                {
                                                    id = i;
                                                    break;
                                                }
                                            }
                                            if (id != c_NoSlot)
                                            {
                                                result = RenderPack(PackType.UserInfo, " has been found. ", myClients[id].Nickname, "", 0, 0, 0);
                                            }
                                            else
                                            {
                                                StringBuilder similar = new StringBuilder(128);
                                                for (int i = 0; i < Engine.MaxClients; i++)
                                                {
                                                    if (myClients[i] != null && myClients[i].Nickname.ToLower().IndexOf(toseek) > -1)
                                                    {
                                                        similar.Append(myClients[i].Nickname);
                                                        similar.Append(" ");
                                                    }
                                                }
                                                if (similar.Length > 0)
                                                {
                                                    result = RenderPack(PackType.Notice, "The following nick is not found: " + HttpUtility.HtmlEncode(toseek) + ". Are you looking for the following nick(s) :" + similar.ToString(), "", "", 0, 0, 0);
                                                }
                                                else
                                                    result = RenderPack(PackType.Notice, "The following nick is not found: " + HttpUtility.HtmlEncode(toseek), "", "", 0, 0, 0);
                                            }
											break;
										// Needs DoorKeeper. Locks the caller's own room, and
										// because publicly is set the announcement goes to
										// admitted users in every room.
										case "lock":
											// lock
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.DoorKeeper)==ElroZa.Interfaces.TicketOptions.DoorKeeper)
											{
												if( myRooms[myClients[cid].Roomid].IsClosed )
												{
													result=RenderPack(PackType.Notice,"Can't lock a locked room.", "", "",0,0,0);
													break;
												}
												myRooms[myClients[cid].Roomid].IsClosed=true;
												result=RenderPack(PackType.Information,"Room is locked by moderator "+myClients[cid].Nickname, "", "",0,0,0);
												publicly=true;
												break;
											}
											result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
											break;
										// Reverse of lock, with the same permission and
										// announcement rules.
										case "unlock":
											// unlock
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.DoorKeeper)==ElroZa.Interfaces.TicketOptions.DoorKeeper)
											{
												if( !myRooms[myClients[cid].Roomid].IsClosed )
												{
													result=RenderPack(PackType.Notice,"Can't unlock an open room.", "", "",0,0,0);
													break;
												}
												myRooms[myClients[cid].Roomid].IsClosed=false;
												result=RenderPack(PackType.Information,"Room is unlocked by moderator "+myClients[cid].Nickname, "", "",0,0,0);
												publicly=true;
												break;
											}
											result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
											break;
										// DoorKeeper only. /l lists the pending (not admitted)
										// users of the caller's room. Otherwise the tar user is
										// admitted and an Accept pack with value 1 is broadcast.
										// The target is found by exact nickname in any room, and
										// only its Allowed flag is checked.
										case "accept":
											// accept
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.DoorKeeper)==ElroZa.Interfaces.TicketOptions.DoorKeeper)
											{
												if( args["l"]!=null )
												{
													// create list
													ListBuilder lb=new ListBuilder("Pending Users");
													for(int i=0;i<MaxClients;i++)
													{
														if(myClients[i]!=null && myClients[i].Roomid == myClients[cid].Roomid && !myClients[i].Allowed)
															lb.Add(myClients[i].Nickname, myClients[i].SelfIntro,"");
													}
													result=lb.ToString();
													lb=null;
													break;
												}

												string target=req.RequestForm["tar"];
												int tid=FindClient(target);
												if( tid == c_NoSlot )
												{
													result=RenderPack(PackType.Notice, "Operation failed. Selected user is not online.", "", "",0,0,0);
													break;
												}
												if(myClients[tid].Allowed )
												{
													result=RenderPack(PackType.Notice, "Invalid operation. Selected user is already in the room.", "", "",0,0,0);
													break;
												}
												myClients[tid].Allowed=true;
												result=RenderPack(PackType.Accept, "", myClients[cid].Nickname,target,1,0,0);
												publicly=true;
												break;
											}
											result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
											break;
										// DoorKeeper only. The tar user must still be pending. It
										// is sent a notice, its slot is cleared without a leave
										// broadcast, and an Accept pack with value 0 is broadcast.
										case "deny":
											// deny
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.DoorKeeper)==ElroZa.Interfaces.TicketOptions.DoorKeeper)
											{
												string target=req.RequestForm["tar"];
												int tid=FindClient(target);
												if( tid == c_NoSlot )
												{
													result=RenderPack(PackType.Notice, "Operation failed. Selected user is not online.", "", "",0,0,0);
													break;
												}
												if(myClients[tid].Allowed )
												{
													result=RenderPack(PackType.Notice, "Invalid operation. Selected user is not waiting to be taken in.", "", "",0,0,0);
													break;
												}
												SendtoSingle(tid,RenderPack(PackType.Notice,"You are denied to access the room.", "", "",0,0,0));
												ClearClient(tid,false);
												result=RenderPack(PackType.Accept, "",myClients[cid].Nickname,target,0,0,0);
												publicly=true;												
												break;
											}
											result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
											break;
										// ViewHiding only. Lists hidden users in the caller's room
										// whose level is not above the caller's, so users of equal
										// level are shown.
										case "hiding":
											// hiding
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.ViewHiding)==ElroZa.Interfaces.TicketOptions.ViewHiding )
											{
												ListBuilder lb=new ListBuilder("Hiding Users");
												for(int i=0;i<MaxClients;i++)
												{
													if(myClients[i]!=null
														&& myClients[i].Roomid == myClients[cid].Roomid 
														&& myClients[i].myStatus==ChatUser.ClientStatus.Hidden
														&& myClients[i].Level<=myClients[cid].Level
														)
														lb.Add(myClients[i].Nickname, myClients[i].SelfIntro,"");
												}
												result=lb.ToString();
												lb=null;
												break;
											}
											result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
											break;
										// SysAlert only, and /t must hold the text. The /g flag
										// only adds a GloCtrl check; the reach comes from the
										// ticket, so a GloCtrl holder alerts every room and anyone
										// else alerts their own room. Pending users receive it
										// too, and nothing is echoed to the sender separately.
										case "alert":
											// alert
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.SysAlert)!=ElroZa.Interfaces.TicketOptions.SysAlert )
											{
												result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
												break;
											}

											if( args["t"]==null || args["t"]=="")
											{
												result=RenderPack(PackType.Notice, "Operation failed. No content provided.", "", "",0,0,0);
												break;
											}

											if( args["g"]!= null && ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)!=ElroZa.Interfaces.TicketOptions.GloCtrl) )
											{
												result=RenderPack(PackType.Notice,"Operation failed. You don't have permission to send alert to all rooms.", "", "",0,0,0);
												break;
											}

											result=RenderPack(PackType.Alert,args["t"],"","",0,0,0);
											SendtoSysChan( ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)==ElroZa.Interfaces.TicketOptions.GloCtrl)?-1:myClients[cid].Roomid, result,true);
											result=null;
											break;
										// SysWarn only. Sends /t as an Alert to the tar user
										// alone; without GloCtrl the target must be in the
										// caller's room. The success notice is built after
										// SendtoSingle and checks the slot again.
										case "warn":
											// warn
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.SysWarn)!=ElroZa.Interfaces.TicketOptions.SysWarn )
											{
												result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
												break;
											}
											if( args["t"]==null || args["t"]=="")
											{
												result=RenderPack(PackType.Notice, "Operation failed. No content provided.", "", "",0,0,0);
												break;
											}

											{
												int tarId=FindClient(req.RequestForm["tar"]);
												if( tarId==c_NoSlot)
												{
													result=RenderPack(PackType.Notice, "Operation failed. Selected user is not online.", "", "",0,0,0);
													break;
												}
												if( ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)!=ElroZa.Interfaces.TicketOptions.GloCtrl) && (myClients[cid].Roomid!=myClients[tarId].Roomid))
												{
													result=RenderPack(PackType.Notice, "Operation failed. Selected user is not in the same room.", "", "",0,0,0);
													break;
												}

												result=RenderPack(PackType.Alert,args["t"],"","",0,0,0);
												SendtoSingle(tarId,result);
												if( myClients[tarId]!=null)
													result=RenderPack(PackType.Notice, "Operation succeeded. Warning has been sent to the following user: "+myClients[tarId].Nickname, "", "",0,0,0);
												else
													result=RenderPack(PackType.Notice, "Operation failed. Selected user is not online.", "", "",0,0,0);
											}
											break;
										// MakeIllu only. A trapped user sees their own messages,
										// but nobody else receives them. /l lists trapped users,
										// across all rooms for GloCtrl holders. Otherwise the tar
										// user is trapped, or released with /u; the target's level
										// must not exceed the caller's, and it must be local
										// unless the caller has GloCtrl.
										case "illu":
											// illusion
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.MakeIllu)!=ElroZa.Interfaces.TicketOptions.MakeIllu )
											{
												result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
												break;
											}
											if( args["l"]!=null )
											{
												// create list
												ListBuilder lb=new ListBuilder("Talk-to-oneself Users");
												for(int i=0;i<MaxClients;i++)
												{
													if(myClients[i]!=null && myClients[i].InIllusion && 
														(
														myClients[i].Roomid == myClients[cid].Roomid || 
														( ((myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)==ElroZa.Interfaces.TicketOptions.GloCtrl))
														)
													)
														lb.Add(myClients[i].Nickname, myRooms[myClients[i].Roomid].RoomName,"");
												}
												result=lb.ToString();
												lb=null;
												break;
											}
											{
												int tarId=FindClient(req.RequestForm["tar"]);
												if( tarId==c_NoSlot)
												{
													result=RenderPack(PackType.Notice, "Operation failed. Selected user is not online.", "", "",0,0,0);
													break;
												}
												if( myClients[tarId].Level>myClients[cid].Level)
												{
													result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
													break;
												}
												if( ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)!=ElroZa.Interfaces.TicketOptions.GloCtrl) && (myClients[cid].Roomid!=myClients[tarId].Roomid))
												{
													result=RenderPack(PackType.Notice, "Operation failed. Selected user is not local.", "", "",0,0,0);
													break;
												}

												if( args["u"]==null )
												{
													myClients[tarId].InIllusion=true;
													result=RenderPack(PackType.Notice, "Operation succeeded. Talk-to-oneself trap has been imposed on "+myClients[tarId].Nickname, "", "",0,0,0);
												}
												else
												{
													myClients[tarId].InIllusion=false;
													result=RenderPack(PackType.Notice, "Operation succeeded. Talk-to-oneself trap has been removed from "+myClients[tarId].Nickname, "", "",0,0,0);
												}
											}
											break;
										// Needs the Ban ticket. GloCtrl holders (fullmember) write
										// to the engine-wide lists, others to their room's lists.
										// /l lists the entries. Otherwise the tar user, whose
										// level must not be above the caller's, is blocked for /m
										// minutes by nickname (/n, DenyName), PC ID (/h,
										// DenyHost), masked IP restriction (/r, RestrictIP) or,
										// only for a fullmember with DenyIP, refused IP (/b). /r
										// and /b exclude each other, and /r wins. The user is then
										// kicked if local, or anywhere when the caller is a
										// fullmember.
										case "ban":
											// ban
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.Ban)!=ElroZa.Interfaces.TicketOptions.Ban )
											{
												result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
												break;
											}
											
										{
											bool fullmember=(myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)==ElroZa.Interfaces.TicketOptions.GloCtrl;
											if( args["l"]!=null )
											{
												// create list
												ListBuilder lb=new ListBuilder("Blocking Entries");
												if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)==ElroZa.Interfaces.TicketOptions.GloCtrl)
												{
													// full member
													lock(BannedNames.SyncRoot)
													{
														foreach(TimeoutString ts in BannedNames.ContainedElements)
														{
															lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"All Rooms");
														}
													}
													lock(BannedIDs.SyncRoot)
													{
														foreach(TimeoutInt64 ts in BannedIDs.ContainedElements)
														{
															lb.Add("","PC ID "+ts.val.ToString()+"/Valid through "+ts.timeout.ToString(),"All Rooms");
														}
													}
													lock(RestrictedIPs.SyncRoot)
													{
														foreach(TimeoutInt64 ts in RestrictedIPs.ContainedElements)
														{
															string ip=new IPEndPoint(ts.val,0).Address.ToString();
															lb.Add("","Restricted IP="+ip+"/Mask="+ts.mask.ToString("X")+"/Valid through "+ts.timeout.ToString(),"All Rooms");
														}
													}
													lock(RefusedIPs.SyncRoot)
													{
														foreach(TimeoutInt64 ts in RefusedIPs.ContainedElements)
														{
															string ip=new IPEndPoint(ts.val,0).Address.ToString();
															lb.Add("","Denied IP="+ip+"/Mask="+ts.mask.ToString("X")+"/Valid through "+ts.timeout.ToString(),"All Rooms");
														}
													}
												}
												lock(myRooms[myClients[cid].Roomid].BannedNames.SyncRoot)											
												{
													foreach(TimeoutString ts in myRooms[myClients[cid].Roomid].BannedNames.ContainedElements)
													{
														lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"Local");
													}
												}
												lock(myRooms[myClients[cid].Roomid].BannedIDs.SyncRoot)
												{
													foreach(TimeoutInt64 ts in myRooms[myClients[cid].Roomid].BannedIDs.ContainedElements)
													{
														lb.Add("","PC ID "+ts.val.ToString()+"/Valid through "+ts.timeout.ToString(),"Local");
													}
												}
												lock(myRooms[myClients[cid].Roomid].RestrictedIPs.SyncRoot)
												{
													foreach(TimeoutInt64 ts in myRooms[myClients[cid].Roomid].RestrictedIPs.ContainedElements)
													{
														string ip=new IPEndPoint(ts.val,0).Address.ToString();
														lb.Add("","Restricted IP="+ip+"/Mask="+ts.mask.ToString("X")+"/Valid through "+ts.timeout.ToString(),"Local");
													}
												}
												result=lb.ToString();
												lb=null;
												break;
											}
											{
												string target=req.RequestForm["tar"];
												int tarId=FindClient(target);
												if( tarId==c_NoSlot)
												{
													result=RenderPack(PackType.Notice, "Operation failed. Selected user is not online.", "", "",0,0,0);
													break;
												}
												if( myClients[tarId].Level>myClients[cid].Level)
												{
													result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
													break;
												}
												// A missing /m converts to 0 and a non-number falls
												// to the catch; both end as 1 minute, which is the
												// minimum. /m:90 blocks for 90 minutes from now.
												int minutes=1;
												try
												{
													minutes=Convert.ToInt32( args["m"] );
												}
												catch
												{
													minutes=1;
												}
												if( minutes<1)
													minutes=1;
												DateTime expire=DateTime.Now.AddMinutes(minutes);
												bool bannicked=false;
												bool bannned=false;
												bool restricted=false;
												bool refused=false;
												if(args["n"]!=null && ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.DenyName)==ElroZa.Interfaces.TicketOptions.DenyName))
												{
													if( fullmember )
													{
														lock(BannedNames.SyncRoot)
														{
															BannedNames.Add(new TimeoutString(target,expire));
														}
													}
													else
													{
														lock(myRooms[myClients[cid].Roomid].BannedNames.SyncRoot)
														{
															myRooms[myClients[cid].Roomid].BannedNames.Add(new TimeoutString(target,expire));
														}
													}
													bannicked=true;
												}
												if(args["h"]!=null && ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.DenyHost)==ElroZa.Interfaces.TicketOptions.DenyHost))
												{
													if( fullmember )
													{
														lock(BannedIDs.SyncRoot)
														{
															BannedIDs.Add(new TimeoutInt64(myClients[tarId].VeriCode,expire));
														}
													}
													else
													{
														lock(myRooms[myClients[cid].Roomid].BannedIDs.SyncRoot)
														{
															myRooms[myClients[cid].Roomid].BannedIDs.Add(new TimeoutInt64(myClients[tarId].VeriCode,expire));
														}
													}
													bannned=true;
												}
												if(args["r"]!=null && ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.RestrictIP)==ElroZa.Interfaces.TicketOptions.RestrictIP))
												{
													// filter IP
													long mask=0xFFFFFFFF;
													// The /r value is read as hex; an empty or
													// unparsable value gives 0xFFFFFFFF, and anything
													// under 255 is raised to 255. /r:FFFF00 gives the
													// mask 0xFFFF00 (16776960).
													try
													{
														mask=Convert.ToInt64( args["r"],16);
													}				
													catch
													{
														mask=0xFFFFFFFF;
													}
													if( mask < 255)
														mask=255;
													if(fullmember)
													{
														lock(RestrictedIPs.SyncRoot)
														{
															RestrictedIPs.Add(new TimeoutInt64(myClients[tarId].IP,expire, mask));
														}
													}
													else
													{
														lock(myRooms[myClients[cid].Roomid].RestrictedIPs.SyncRoot)
														{
															myRooms[myClients[cid].Roomid].RestrictedIPs.Add(new TimeoutInt64(myClients[tarId].IP,expire, mask));
														}
													}
													restricted=true;
												}
												else if( args["b"]!=null )
												{
													if( fullmember && ((myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.DenyIP)==ElroZa.Interfaces.TicketOptions.DenyIP))
													{
														long mask=0xFFFFFFFF;
														try
														{
															mask=Convert.ToInt64( args["b"],16);
														}
														catch
														{
															mask=0xFFFFFFFF;
														}
														if( mask < 255)
															mask=255;
														RefusedIPs.Add(new TimeoutInt64(myClients[tarId].IP,expire, mask));
														refused=true;
													}
												}
												//perform kick-out
												int rid=myClients[tarId].Roomid;
												// Kicking needs the target in the caller's room
												// unless the caller is a fullmember. If any block
												// was recorded, the Ban pack carrying the minutes
												// goes to the target's room before ClearClient; a
												// plain kick clears the slot first and then sends
												// the pack with 0 minutes.
												if( fullmember || (rid == myClients[cid].Roomid))
												{
													// Local
													StringBuilder trt=new StringBuilder(64);
													trt.Append("The following user is kicked out: "+target);
													if(bannicked)
														trt.Append("(Nick blocked)");
													if(bannned)
														trt.Append("(Pc blocked)");
													if(restricted)
														trt.Append("(IP restricted)");
													if(refused)
														trt.Append("(IP refused)");

													string reason=args["t"];
													if(reason==null)
													{
														reason="";
													}

													if( bannicked || bannned || restricted|| refused)
													{
														trt.Append(", valid "+minutes+"min");
														result=RenderPack(PackType.Ban,reason,myClients[cid].Nickname,target,minutes,0,0);
														SendtoSysChan(rid, result,false);
														ClearClient(tarId,false);
													}
													else
													{
														result=RenderPack(PackType.Ban,reason,myClients[cid].Nickname,target,0,0,0);
														ClearClient(tarId,false);
														SendtoSysChan(rid, result,false);
													}
													result=RenderPack(PackType.Notice,trt.ToString(),"","",0,0,0);
													trt=null;
													break;
												}
												// The target is outside the caller's room and the
												// caller lacks GloCtrl. Room blocks already recorded
												// stay in place, no kick happens, and the notice
												// lists them. A refused IP cannot appear here,
												// because /b needs a fullmember.
												StringBuilder rtr=new StringBuilder(64);
												rtr.Append("The following user is not local. To effectively block user, please block his/her channels: "+target);
												if( bannicked || bannned || restricted)
												{
													rtr.Append(". Blocking measures include: ");
													if(bannicked)
														rtr.Append("(Nick blocked)");
													if(bannned)
														rtr.Append("(Pc blocked)");
													if(restricted)
														rtr.Append("(IP restricted)");
												}
												result=RenderPack(PackType.Notice,rtr.ToString(),"","",0,0,0);
												rtr=null;
											}
											break;
										}
										// Needs DenyChan. Blocks a nickname from speaking on
										// chosen channels for /m minutes: /g global, /w help, /v
										// private, /p room. /a together with GloCtrl writes to the
										// engine-wide lists, otherwise to the caller's room. /l
										// lists entries, the engine-wide ones only for GloCtrl
										// holders. The target is a nickname and need not be
										// online.
										case "chan":
											// chan
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.DenyChan)!=ElroZa.Interfaces.TicketOptions.DenyChan )
											{
												result=RenderPack(PackType.Notice,"You don't have required permission on this operation.", "", "",0,0,0);
												break;
											}
											{
												bool crossrooms=args["a"]!=null && ((myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)==ElroZa.Interfaces.TicketOptions.GloCtrl);
												if( args["l"]!=null )
												{
													// create list
													ListBuilder lb=new ListBuilder("Channel-Blocking Entries");
													if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)==ElroZa.Interfaces.TicketOptions.GloCtrl)
													{
														// full member
														lock(BChanG.SyncRoot)
														{
															foreach(TimeoutString ts in BChanG.ContainedElements)
															{
																lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"All Rooms/Global Channel");
															}
														}
														lock(BChanW.SyncRoot)
														{
															foreach(TimeoutString ts in BChanW.ContainedElements)
															{
																lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"All Rooms/Help Channel");
															}
														}
														lock(BChanV.SyncRoot)
														{
															foreach(TimeoutString ts in BChanV.ContainedElements)
															{
																lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"All Rooms/Private Channel");
															}
														}
														lock(BChanP.SyncRoot)
														{
															foreach(TimeoutString ts in BChanP.ContainedElements)
															{
																lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"All Rooms/Room Channel");
															}
														}
													}
													lock(myRooms[myClients[cid].Roomid].BChanG.SyncRoot)
													{
														foreach(TimeoutString ts in myRooms[myClients[cid].Roomid].BChanG.ContainedElements)
														{
															lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"Local/Global Channel");
														}
													}
													lock(myRooms[myClients[cid].Roomid].BChanW.SyncRoot)
													{
														foreach(TimeoutString ts in myRooms[myClients[cid].Roomid].BChanW.ContainedElements)
														{
															lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"Local/Help Channel");
														}
													}
													lock(myRooms[myClients[cid].Roomid].BChanV.SyncRoot)
													{
														foreach(TimeoutString ts in myRooms[myClients[cid].Roomid].BChanV.ContainedElements)
														{
															lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"Local/Private Channel");
														}
													}
													lock(myRooms[myClients[cid].Roomid].BChanP.SyncRoot)
													{
														foreach(TimeoutString ts in myRooms[myClients[cid].Roomid].BChanP.ContainedElements)
														{
															lb.Add(ts.str,"Valid through "+ts.timeout.ToString(),"Local/Room Channel");
														}
													}
													result=lb.ToString();
													lb=null;
													break;
												}
											{
												string target=req.RequestForm["tar"];
												if( target==null || target=="" )
												{
													result=RenderPack(PackType.Notice,"Please specify a user.", "", "",0,0,0);
													break;
												}
												// Minutes default to 0 and negative values become 0.
												// With 0 the entry is added with the current time as
												// its expiry, and the notice reports the block as
												// canceled.
												int minutes=0;
												try
												{
													minutes=Convert.ToInt32( args["m"] );
												}
												catch
												{
													minutes=0;
												}
												if( minutes<0)
													minutes=0;
												DateTime expire=DateTime.Now.AddMinutes(minutes);
												bool bg=false;
												bool bw=false;
												bool bp=false;
												bool bv=false;
												// The same TimeoutString instance is added to every
												// selected list.
												TimeoutString tstr=new TimeoutString(target,expire);
												if(args["g"]!=null)
												{
													if( crossrooms )
													{
														lock(BChanG.SyncRoot)
														{
															BChanG.Add(tstr);
														}
													}
													else
													{
														lock(myRooms[myClients[cid].Roomid].BChanG.SyncRoot)
														{
															myRooms[myClients[cid].Roomid].BChanG.Add(tstr);
														}
													}
													bg=true;
												}
												if(args["w"]!=null)
												{
													if( crossrooms )
													{
														lock(BChanW.SyncRoot)
														{
															BChanW.Add(tstr);
														}
													}
													else
													{
														lock(myRooms[myClients[cid].Roomid].BChanW.SyncRoot)
														{
															myRooms[myClients[cid].Roomid].BChanW.Add(tstr);
														}
													}
													bw=true;
												}
												if(args["v"]!=null)
												{
													if( crossrooms )
													{
														lock(BChanV.SyncRoot)
														{
															BChanV.Add(tstr);
														}
													}
													else
													{
														lock(myRooms[myClients[cid].Roomid].BChanV.SyncRoot)
														{
															myRooms[myClients[cid].Roomid].BChanV.Add(tstr);
														}
													}
													bv=true;
												}
												if(args["p"]!=null)
												{
													if( crossrooms )
													{
														lock(BChanP.SyncRoot)
														{
															BChanP.Add(tstr);
														}
													}
													else
													{
														lock(myRooms[myClients[cid].Roomid].BChanP.SyncRoot)
														{
															myRooms[myClients[cid].Roomid].BChanP.Add(tstr);
														}
													}
													bp=true;
												}
												tstr=null;
												StringBuilder chanlist=new StringBuilder(64);
												if( bg || bw || bp || bv)												
												{
													if( minutes>0)
														chanlist.Append("Channel-blocking imposed on the selected user among the following channel(s): ");
													else
														chanlist.Append("Channel-blocking canceled on the selected user among the following channel(s): ");
													if( bg )
														chanlist.Append(" Global Channel");
													if( bw )
														chanlist.Append(" Help Channel");
													if( bv )
														chanlist.Append(" Private Channel");
													if( bp )
														chanlist.Append(" Room Channel");
													if( minutes>0)
														chanlist.Append(", valid "+minutes+"min");
												}
												else
												{
													chanlist.Append("No channel-blocking actions taken against user " + HttpUtility.HtmlEncode(target));
												}
												result=RenderPack(PackType.Notice,chanlist.ToString(),"","",0,0,0);
												break;											
											}
											}
										// Clears the caller's slot with a public leave notice.
										// Nothing is sent back, since the slot no longer exists.
										case "quit":
											// quit
											ClearClient(cid,true);
											result=null;
											break;
									}
									// Private results go to the caller alone; public ones go to
									// every admitted user in all rooms.
									if( result!=null )
									{
										if(!publicly)
										{
											if(notifyroom)
											{
												result=result+"<script>parent.reloadlisting();</script>";
											}
											// private
											SendtoSingle(cid,result);
										}
										else
										{
											// public
											SendtoSysChan(-1, result,false);
										}
										
									}
									
								}
							}
							args=null;
						}
					}
					else
					{
						// speech
						int chan=0;							
						// chan selects the channel: 0 private, 1 room, 2 help, 3 emphatic, 4
						// global, 5 broadcast. Unparsable or out-of-range values fall back to 0.
						try
						{
							chan=Convert.ToInt32(req.RequestForm["chan"]);						
						}
						catch
						{
							chan=0;
						}
						if( chan<0 || chan>5)
						{
							chan=0;
						}
						
						// The body is HTML-encoded here; only broadcast delivery uses the raw form
						// text instead.
						string bd=HttpUtility.HtmlEncode(req.RequestForm["body"]);
						string tar=req.RequestForm["tar"];
						if( tar==null)
							tar="";
						// Color and action codes are passed to the client unchanged; they default
						// to 1 and 0.
						int col=1;
						try
						{
							col=Convert.ToInt32(req.RequestForm["color"]);						
						}
						catch
						{
							col=1;
						}
						int act=0;
						try
						{
							act=Convert.ToInt32(req.RequestForm["act"]);						
						}
						catch
						{
							act=0;
						}
						lock(SyncRoot)
						{
							if( IsCookieValid(cid,key) )
							{
								// Private messages are not written to the server log; every other
								// channel is.
								if( chan!=0 )
								{
									// speach
									sLog.Log(ServerLog.EntryType.MsgEvent,sender.RemoteIP,myClients[cid].VeriCode,myClients[cid].Nickname+">"+req.RequestForm["tar"]+":"+req.RequestForm["body"]);
								}
								// A user still waiting for admission may speak only on the help
								// channel.
								if( (!myClients[cid].Allowed && (chan!=2)))
								{
									// not approved
									string result=RenderPack(PackType.Notice,"Your access request hasn't been permitted.", "", "",0,0,0);
									SendtoSingle(cid,result);
								}
								else
								{					
									// check privilege
									bool granted=true;
									// Each channel needs its ticket bit and, where a block list
									// exists, the nickname must be absent from both the
									// engine-wide list and the sender's room list. Help accepts
									// ChanW or HandleW, channel 3 is always refused, and broadcast
									// needs ChanS with no block lists.
									switch(chan)
									{
										case 1:
											// room
											if(
												( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.ChanP)!=ElroZa.Interfaces.TicketOptions.ChanP)||
												BChanP.Match(myClients[cid].Nickname) || 
												myRooms[myClients[cid].Roomid].BChanP.Match(myClients[cid].Nickname)
												)
											{
												granted=false;
											}
											break;
										case 2:
											// help
											if(
												( 
													((myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.ChanW)!=ElroZa.Interfaces.TicketOptions.ChanW)&&
													( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.HandleW)!=ElroZa.Interfaces.TicketOptions.HandleW)
												) ||
												BChanW.Match(myClients[cid].Nickname) || 
												myRooms[myClients[cid].Roomid].BChanW.Match(myClients[cid].Nickname)
												)
											{
												granted=false;
											}
											break;
										case 3:
											// private
											granted=false;
											break;
										case 4:
											// global
											if(
												( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.ChanG)!=ElroZa.Interfaces.TicketOptions.ChanG)||
												BChanG.Match(myClients[cid].Nickname)|| 
												myRooms[myClients[cid].Roomid].BChanG.Match(myClients[cid].Nickname)
												)
											{
												granted=false;
											}
											break;
										case 5:
											// GM Broadcast
											if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.ChanS) !=ElroZa.Interfaces.TicketOptions.ChanS)
												granted=false;
											break;												
										default:
											//private
											if(
												( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.ChanV)!=ElroZa.Interfaces.TicketOptions.ChanV)||
												BChanV.Match(myClients[cid].Nickname)|| 
												myRooms[myClients[cid].Roomid].BChanV.Match(myClients[cid].Nickname)
												)
											{
												granted=false;
											}
											break;
									}
									if( !granted)
									{
										string result=RenderPack(PackType.Notice,"Sorry, you are not allowed to send a message via this channel.", "", "",0,0,0);
										SendtoSingle(cid,result);
									}
									else
									{
										// check whether banned.
										bool passed=true;
										// Filtering skips trapped users and the help and broadcast
										// channels. A strict match traps the sender from this
										// message on but leaves passed true. A private-pattern
										// match on any channel, or a public-pattern match off the
										// private channel, sets passed to false.
										if( !myClients[cid].InIllusion && chan!=2 && chan!=5)
										{
											// ignore GM and emphatic to improve speed
											if( !IsSLegal(bd)  )
											{
												myClients[cid].InIllusion=true;
												sLog.Log(ServerLog.EntryType.MsgEvent,myClients[cid].IP,myClients[cid].VeriCode,"Strictly Banned("+bd+")");
											}
											else
											{
												if( !IsVLegal(bd) || ( chan!=0 && !IsPLegal(bd)))
												{
													// private, room or global and banned
													passed=false;
													sLog.Log(ServerLog.EntryType.MsgEvent,myClients[cid].IP,myClients[cid].VeriCode,"Banned("+bd+")");
												}
											}
										}
										// check tar existence
										int t=c_NoSlot;
										// Broadcasts carry no target.
										if( chan==5)
											tar="";
										if( tar!="")
										{
											// The lookup uses the raw nickname; only afterwards is
											// tar encoded and stripped of apostrophes for display.
											t=FindClient(tar);
											tar=HttpUtility.HtmlEncode(tar).Replace("'","");
										}

										// Trapped or filtered messages are echoed to the sender
										// alone, so the sender's own view looks like a normal
										// send.
										if(myClients[cid].InIllusion || !passed)
										{
											// illusion, only send to cid
											string result=RenderPack(PackType.Message,bd,myClients[cid].Nickname,tar,chan,col,act);		
											SendtoSingle(cid,result);
										}
										else
										{
											// Delivery by channel. Private goes to sender and
											// target. Room goes to the sender's room plus the
											// target. Help goes to sender, target and HandleW
											// holders. Global goes to rooms that do not block the
											// sender. Broadcast goes to the sender's room, or to
											// all rooms with GloCtrl.
											if(chan==0)
											{
												// private
												string result=RenderPack(PackType.Message,bd,myClients[cid].Nickname,tar,chan,col,act);		
												SendtoPrv(cid, t,result);
											}
											else if(chan==1 )
											{
												// room		
												string result=RenderPack(PackType.Message,bd,myClients[cid].Nickname,tar,chan,col,act);		
												SendtoRoom(myClients[cid].Roomid, cid, t, result);
											}
											else if( chan==2)
											{
												// GM
												if( ( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.HandleW)!=ElroZa.Interfaces.TicketOptions.HandleW) && t!=c_NoSlot &&((myClients[t].Ticket & ElroZa.Interfaces.TicketOptions.HandleW)!=ElroZa.Interfaces.TicketOptions.HandleW))
												{
													// Reached when the sender lacks HandleW and names an
													// online user who also lacks it. Help messages
													// without a target, or to an offline nickname, go
													// through.
													string result=RenderPack(PackType.Notice,"Sorry, you can't send a message via this channel to "+tar,"","",0,0,0);
													SendtoSingle(cid,result);
												}
												else
												{
													string result=RenderPack(PackType.Message,bd,myClients[cid].Nickname,tar,chan,col,act);		
													SendtoGM(cid, t, result);
												}


											}
											else if( chan==3)
											{
												// emphatic
											}
											else if( chan==4)
											{
												// global
												string result=RenderPack(PackType.Message,bd,myClients[cid].Nickname,tar,chan,col,act);		
												SendtoGlobal(cid, result);
											}
											else if( chan==5)
											{
												// broadcast
												string result=RenderPack(PackType.Notice,req.RequestForm["body"],"","",chan,col,act);		
												int rid=-1;
												if( (myClients[cid].Ticket & ElroZa.Interfaces.TicketOptions.GloCtrl)!=ElroZa.Interfaces.TicketOptions.GloCtrl)
												{
													rid=myClients[cid].Roomid;
												}
												SendtoSysChan(rid, result,false);
											}
										}

										
										// After delivery, tells the sender when the named target
										// is offline or still pending. Pending targets still get
										// help messages.
										if( tar!="" )
										{
											if( t==c_NoSlot || myClients[t]==null)
											{
												string result=RenderPack(PackType.Notice,"The user whom you are sending a message to is not online: "+tar,"","",0,0,0);
												SendtoSingle(cid,result);
											}
											else if( !myClients[t].Allowed && chan!=2)
											{
												string result=RenderPack(PackType.Notice,"The user whom you are sending a message to is waiting for access permission and can't receive any message."+tar,"","",0,0,0);
												SendtoSingle(cid,result);
											}
										}
									}
								
								}
							}
						}
					}
				}
				// Command and speech posts always end with an empty 204 response.
				req=null;
				res.ResponseCode=HttpResponse.Code204;
				sender.Write(null);
				return;
			}

			// GetFile compares the file time with If-Modified-Since to set Is304.
			WebFile wf=fcm.GetFile( req.RequestPath, req.IfModSince);

			if(!wf.Exists)
			{
                wf = null;
				sLog.Log(ServerLog.EntryType.HttpErr, sender.RemoteIP, 0, req.Method + " " + req.RequestPath + " 404 Not Found");
				res.ResponseCode=HttpResponse.Code404;
				sender.Write(null);
				return;
			}

			if( wf.Is304 )
			{
				wf=null;
				res.ResponseCode=HttpResponse.Code304;
				sender.Write(null);
				return;
			}

			// A file with a raw buffer, or with no compiled items, is sent as it is, with its
			// length and modification time.
			if(wf.Buffer!=null || wf.Items==null)
			{
				// raw file
				res.ContentLength=wf.Length;
				res.LastModified=wf.LastWriteTime;
				sender.Write( wf.Buffer );
				wf=null;
				return;
			}
			
			CompiledItem[] cis=wf.Items;
            wf = null;

			//standard HTML template, need parsing
			StringBuilder sb=new StringBuilder(4096*2);

            // rgt holds the session user's ticket bits, or 0 without a valid session; When and
            // WhenAny items test against it.
            int ptr = 0, rgt = 0;
            // PC ID sent by the browser. LogonCheck issues a new one when it is below 1.
            int vcode=sender.ParseVeriCode();
            int cid2;
            string key2;
			sender.ParseSession(out cid2,out key2);
			lock(SyncRoot)
			{
				if(IsCookieValid(cid2,key2))
				{
					rgt=(int)myClients[cid2].Ticket;
				}
			}

			// Walks the compiled items in order. Conditional items move ptr forward, and the
			// loop's ptr++ then steps past the item jumped to.
			for(;ptr<cis.Length;ptr++)
			{
				CompiledItem ci=cis[ptr];
				switch(ci.Type)
				{	
					case CompiledItem.ItemType.Plain:
						sb.Append(ci.Content);
						break;
					// Reached in sequence only after its When branch was output, so it jumps to
					// PointerEnd and leaves out the else content.
					case CompiledItem.ItemType.Else:
						if(ci.PointerEnd!=-1)
							ptr=ci.PointerEnd;
						break;

					// Requires every bit of Param in rgt. With Param 6 and rgt 4, 6 & 4 is 4, not
					// 6, so output jumps to the else branch, or past the end when there is none.
					case CompiledItem.ItemType.When:
						if( (ci.Param & rgt)!=ci.Param )
						{
							// the condition if false, goto next EndWhen, ifExists
							if(ci.PointerElse!=-1)
								ptr=ci.PointerElse;
							else
								if(ci.PointerEnd!=-1)
									ptr=ci.PointerEnd;
						}
						break;
					// Requires any bit of Param. With Param 6 and rgt 4, 6 & 4 is 4, so the
					// content is kept.
					case CompiledItem.ItemType.WhenAny:
						if( (ci.Param & rgt)==0 )
						{
							// the condition if false, goto next EndWhen, ifExists
							if(ci.PointerElse!=-1)
								ptr=ci.PointerElse;
							else
								if(ci.PointerEnd!=-1)
									ptr=ci.PointerEnd;
						}
						break;
					// Turns this response into the user's push stream: keep-alive off, a fixed
					// large Content-Length, and ClientID set so WriteCompleted hands the socket to
					// cpm instead of closing it.
					case CompiledItem.ItemType.ReceiveMessages:
						// only connect when you want to receive messages
						lock(SyncRoot)
						{
							if(IsCookieValid(cid2,key2))
							{
								res.WillKeepAlive=false;
								res.ContentLength=ServerDefault.MAXCPBYTES;
								sender.ClientID=cid2;
								sLog.Log(ServerLog.EntryType.UserJoins,sender.RemoteIP,myClients[cid2].VeriCode,myClients[cid2].Nickname);
							}
						}
						break;
					// Renders one radio button per room, with its current user count. A Param
					// above 1 lays them out in a table of Param columns and pads the last row; 1
					// or less separates them with <br>. With Param 3 and four rooms, the output is
					// one full row, then a row with one room and two empty cells.
					case CompiledItem.ItemType.InsertRoomRadioOps:
					{
						int mod=1;						
						lock(SyncRoot)
						{
							for( int i=0;i<myRooms.Length;i++)
							{
								if(myRooms[i]!=null)
								{
									if(ci.Param>1)
									{
										if(mod==1)
											sb.Append("<tr>");
										sb.Append("<td>");
									}
									sb.Append("<input type=radio name=roomid value="+i+" id=roomid"+i+"><label for=roomid");
									sb.Append(i);
									sb.Append(">");										
									sb.Append( myRooms[i].RoomName );
									sb.Append("(");										
									sb.Append(myRooms[i].CurrentClients);
									sb.Append(")");										
									sb.Append("</label>");										
									if( ci.Param>1)
									{
										sb.Append("</td>");

										mod++;
										if(mod>ci.Param)
										{
											mod=1;
											sb.Append("</tr>");
										}
									}
									else
										sb.Append("<br>");										
								}
							}
							if(ci.Param>1 && mod>1)
							{
								for(int i=mod;i<=ci.Param;i++)
								{
									sb.Append("<td></td>");
								}
								sb.Append("</tr>");
							}
						}
						break;
					}
					
					// Emits a JavaScript array for the caller's room, one entry per user: name
					// (empty for hidden users), self-intro with apostrophes escaped, status
					// number, 1 or 0 for admitted, and CustVal. Without a valid session nothing is
					// written.
					case CompiledItem.ItemType.GetClientArray:
						lock(SyncRoot)
						{
							if(IsCookieValid(cid2,key2))
							{
								sb.Append("new Array(");
								bool wrote=false;
								for(int i=0;i<MaxClients;i++)
								{
									if(myClients[i]!=null && myClients[i].Roomid==myClients[cid2].Roomid )
									{
										if( wrote )
										{
											sb.Append(",");
										}
										sb.Append("new Array('");
										if(myClients[i].myStatus!=ChatUser.ClientStatus.Hidden)
											sb.Append(myClients[i].Nickname);
										sb.Append("','");
										sb.Append(myClients[i].SelfIntro.Replace("'","\\'"));
										sb.Append("',");
										sb.Append((int)myClients[i].myStatus);
										sb.Append(",");
										sb.Append(myClients[i].Allowed?"1":"0");
										sb.Append(",");
										sb.Append(myClients[i].CustVal);
										sb.Append(")");
										wrote=true;
									}
								}
								sb.Append(")");
							}
						}
						break;
					// Emits a JavaScript array of [room id, name, user count] for every room, with
					// or without a session.
					case CompiledItem.ItemType.GetRoomArray:
						sb.Append("new Array(");
						bool wrote2=false;
						lock(SyncRoot)
						{
							
							for(int i=0;i<myRooms.Length;i++)
							{
								if(myRooms[i]!=null )
								{
									if( wrote2 )
									{
										sb.Append(",");
									}

									sb.Append("new Array(");
									sb.Append(i);
									sb.Append(",'");
									sb.Append(myRooms[i].RoomName.Replace("'","\\'"));
									sb.Append("',");
									sb.Append(myRooms[i].CurrentClients);
									sb.Append(")");
									wrote2=true;
								}
							}
						}
						sb.Append(")");
						break;
					case CompiledItem.ItemType.GetCurrentRoomName:
						lock(SyncRoot)
						{
							if(IsCookieValid(cid2,key2))
							{
								sb.Append(myRooms[myClients[cid2].Roomid].RoomName);
							}
						}
						break;
					// Logs on with the posted USER, PASS, AboutMe and roomid. It issues or checks
					// the PC ID, sanitizes and checks the nickname, and validates the room. A
					// valid session for the same nickname and room is reused; otherwise the
					// verifier is asked for a ticket and the user takes a free slot or, with
					// Replace, a same-named user's slot. Every refusal redirects and returns
					// before the page body is written.
					case CompiledItem.ItemType.LogonCheck:
					{
						if( vcode<1 )
						{
							// A browser without a PC ID gets the next counter value, sent back on
							// the response.
							vcode=Interlocked.Increment(ref NextCID);
							res.VeriCode=vcode;
						}
						else
						{
							// check ban by PC ID
							if( BannedIDs.Match(vcode))
							{
								sLog.Log(ServerLog.EntryType.UserDenied,sender.RemoteIP,vcode,"PC ID Denied");
								sender.Redirect(RedirectTargets.VeriCodeDenied);
								return;
							}
						}

						string un=req.RequestForm["USER"];
						string pw=req.RequestForm["PASS"];
						if( pw==null)
							pw="";
						string ab=null;
						if( un==null )
						{
							un="";
						}
						// Removes apostrophes, slashes, angle brackets and backslashes, then
						// HTML-encodes. The length limit is checked on the encoded form, so "a&b"
						// counts as 7 characters.
						un=un.Replace("'","").Trim();
						un=un.Replace("/","");
						un=un.Replace("<","");
						un=un.Replace(">","");
						un=un.Replace(@"\","");
						if( un=="")
						{
							un="(anonymous)";
						}
						else
							un=HttpUtility.HtmlEncode(un);
						if( un.Length>ServerDefault.MAXNICKLENGTH )
						{
							sender.Redirect(RedirectTargets.NicknameTooLong);
							return;
						}
				
						//check ban
						if( BannedNames.Match(un))
						{
							sLog.Log(ServerLog.EntryType.UserDenied,sender.RemoteIP,vcode,"Name ("+un+") Denied");
							sender.Redirect(RedirectTargets.NicknameDenied);
							return;
						}
						ab=HttpUtility.HtmlEncode( req.RequestForm["AboutMe"]);
						// A missing or over-long self-intro becomes empty instead of refusing the
						// logon.
						if( ab==null || ab.Length>ServerDefault.MAXINTROLENGTH)
						{
							ab="";
						}
						int roomid=ChatRoom.c_InvalidRoom;
						try
						{
							roomid=Convert.ToInt32(req.RequestForm["roomid"]);
						}
						catch
						{
							roomid=ChatRoom.c_InvalidRoom;
						}


						// perform internal veri
						bool legal=true;
						int exId=0;
						int currClients=0;
						bool roomclosed=false;
						// The room id and room-level admission are checked under the lock, and the
						// room values the verifier needs are copied out, so the verifier call
						// itself runs without holding SyncRoot.
						lock(SyncRoot)
						{
							if( roomid<0 || roomid>=myRooms.Length || myRooms[roomid]==null )
							{
								sender.Redirect(RedirectTargets.RoomNotSpecified);
								return;
							}
							legal=myRooms[roomid].IsLegal(un,vcode,sender.RemoteIP);
							if( legal )
							{
								exId=myRooms[roomid].ExternalID;
								currClients=myRooms[roomid].CurrentClients;
								roomclosed=myRooms[roomid].IsClosed;
							}
						}
						if(!legal)
						{
							sLog.Log(ServerLog.EntryType.UserDenied,sender.RemoteIP,vcode,"Name ("+un+") SelfIntro("+ab+") Denied of Room("+roomid+")");
							sender.Redirect(RedirectTargets.RoomDenied);
							return;
						}

						bool wrong=true;
						lock(SyncRoot)
						{
							// A reload by a user already logged on with the same nickname and room
							// keeps the slot and refreshes intro, PC ID and address. Any other
							// valid session is logged off with a public notice before the new
							// logon.
							if(IsCookieValid(cid2,key2))
							{
								if(myClients[cid2].Nickname==un && myClients[cid2].Roomid==roomid)
								{
									cpm.InitSlot(cid2);
									myClients[cid2].SelfIntro=ab;
									myClients[cid2].VeriCode=vcode;
									myClients[cid2].IP=sender.RemoteIP;
									sb.Append("<script language=javascript>var myName='"+un+"';</script>");
									wrong=false;
								}
								else
								{
									ClearClient(cid2,true);
								}
							}
						}
						if(wrong)
						{	

							// Veriserver check
							ElroZa.Interfaces.UserInfo info=null;
							try
							{
								// A verifier exception is logged and then handled like a null
								// answer.
								info=rcs.GetChatUserTicket(un, pw, exId, currClients, roomclosed);
							}
							catch(Exception ex)
							{
								sLog.Log(ServerLog.EntryType.EngineEvent,sender.RemoteIP,vcode,ex.Message);
							}
							if(info==null)
							{
								// server cannot connect
								sLog.Log(ServerLog.EntryType.UserDenied,sender.RemoteIP,vcode,"Name ("+un+") SelfIntro("+ab+") VeriServer Error");
								sender.Redirect(RedirectTargets.VeriServerFailed);
								return;
							}
							// Without the Logon bit, the verifier's ExtraInfo is used either as a
							// redirect target or as a message written as the response body.
							if( (info.Ticket & ElroZa.Interfaces.TicketOptions.Logon) != ElroZa.Interfaces.TicketOptions.Logon)
							{
								if( info.WillRedirect && info.ExtraInfo!=null && info.ExtraInfo!="")
									sender.Redirect( info.ExtraInfo );
								else
								{
									string deny=info.ExtraInfo;
									if( deny==null || deny=="")
										deny="Internal Error.";
									byte[] bdeny=System.Text.Encoding.Default.GetBytes(deny);
									res.ContentLength=bdeny.Length;
									sender.Write(bdeny);
								}
								return;
							}
							
							lock(SyncRoot)
							{
								// The room may have been deleted while the verifier was called, so
								// it is checked again.
								if(myRooms[roomid]==null)
								{
									sender.Redirect(RedirectTargets.RoomNotSpecified);
									return;
								}

								string low=un.ToLower();
								int newClientSlot=c_NoSlot;
								// Takes the first free slot, but a case-insensitive nickname match
								// ends the scan: with Replace that slot is reused, otherwise the
								// logon is refused.
								for(int i=0;i<MaxClients;i++)
								{
									if(myClients[i]==null)
									{
										// free slots
										if(newClientSlot==c_NoSlot)
											newClientSlot=i;
									}
									else
									{
										if(myClients[i].Nickname.ToLower()==low)
										{
											if( (info.Ticket & ElroZa.Interfaces.TicketOptions.Replace)!=ElroZa.Interfaces.TicketOptions.Replace)
											{
												// nickname duplicated
												sender.Redirect(RedirectTargets.DuplicatedName);
												return;
											}
											//will replace previous user
											newClientSlot=i;
											break;
										}
									}
								}
								if(newClientSlot==c_NoSlot)
								{
									// no free slots
									sender.Redirect(RedirectTargets.SlotNotEnough);
									return;
								}

								ChatUser newUser=new ChatUser(vcode, info.Ticket, info.UserLevel, info.CustVal, sender.RemoteIP, roomid, un, ab);
								
								// Clears whatever occupied the slot without a leave notice, which
								// also lowers that user's room count, before the new user is
								// counted.
								ClearClient(newClientSlot,false);
								cpm.InitSlot(newClientSlot);
								myRooms[roomid].CurrentClients++;								



								myClients[newClientSlot]=newUser;

								// Put session key
								res.CookieSession="FlexEngineSession="+newClientSlot+"&"+newUser.ClientKey+"; path="+"/";

								sLog.Log(ServerLog.EntryType.UserJoins,sender.RemoteIP,vcode,"Name ("+un+") SelfIntro("+ab+") Room("+roomid+")");
								sb.Append("<script language=javascript>var myName='"+un+"';</script>");
								// Users without NoPending start unadmitted and are told to wait.
								// The Enter pack carries 1 for pending and 0 for admitted.
								if( (info.Ticket & ElroZa.Interfaces.TicketOptions.NoPending)!=ElroZa.Interfaces.TicketOptions.NoPending)
								{
									// send notice for wait
									newUser.Allowed=false;
									SendtoSingle(newClientSlot,RenderPack(PackType.Notice, "Please wait for access permission.", "", "",0,0,0));
								}
								string pack=RenderPack(PackType.Enter,ab,un,"",newUser.Allowed?0:1,0,0);
								string version="<script>alert('This chat room is powered by a free demo edition of ElroZa 2.0\\n\\rVisit http://www.elroza.com for more information.\\n\\r(Engine Serial Number:"+myProductSn+")');</script>";
								SendtoSingle(newClientSlot,version);
								version=null;
								SendtoSysChan(roomid, pack,false);
							}
						}
						break;
					}				
				}
			}


			// The page is encoded with the system default code page. A push-stream response keeps
			// its fixed Content-Length; any other gets the real length.
			byte[] buf=System.Text.Encoding.Default.GetBytes(sb.ToString());
            cis = null;
			sb=null;
            if(res.ContentLength!=ServerDefault.MAXCPBYTES)
                res.ContentLength = buf.Length;   

			sender.Write(buf);
		}

		/// <summary>
		/// Runs after a response is written. A response marked with a client id becomes that slot's
		/// push socket, which cpm keeps while the slot still has a user and which is closed
		/// otherwise. Other connections read their next request when keep-alive applies, or are
		/// closed. While the engine is not Running, every connection is closed.
		/// </summary>
		private static void WriteCompleted(HttpSocket sender)
		{
			if( IsEngineRunning )
			{
				//Server is running, process
				if( sender.ClientID != c_NoSlot )
				{
					// user logon
					// reserve the socket
     				int cid=sender.ClientID;					
					Socket nsock=sender.ExtractSocket();				
					sender=null;
					lock(SyncRoot)
					{
						if(myClients[cid]!=null)
						{
							cpm.SetSocket(cid, nsock);
						}
						else
						{
							// forced logoff
							try
							{
								nsock.Close();
							}
							catch
							{
							}
						}
					}
				}
				else
				{
					// keep alive otherwise
                    if (sender.KeepAlive)
                    {
                        // next request
                        sender.ReadRequest();
                    }
                    else
                    {
                        sender.Close();
                    }
				}
			}
			else
			{
				sender.Close();
			}				
		}

		/// <summary>
		/// Returns whether the remote address matches an engine-wide refused entry; room-level
		/// checks happen later, at logon.
		/// </summary>
		private static bool OnIPCheck(HttpSocket sender,IPCheckEventArgs e)
		{
			return RefusedIPs.Match( e.IPAddress );//first checked, for speed
		}
		#region inter communication

		/// <summary>
		/// Appends a pack to one slot's buffer; the caller must pass an index that exists in gob.
		/// </summary>
		private static void SendtoSingle(int clientid, string content)
		{
			gob[clientid].Append(content);
		}

		/// <summary>
		/// Help-channel delivery. The bytes go once each to the sender, to the target if online,
		/// and to every other HandleW holder; admission status is not checked.
		/// </summary>
		private static void SendtoGM(int clientid, int tid, string content)
		{
			// find 
			byte[] buf=System.Text.Encoding.Default.GetBytes(content);
            if (myClients[clientid] != null)
            {
                gob[clientid].Append( buf);
            }
            if( tid!=c_NoSlot && tid!=clientid && myClients[tid]!=null)
            {
                gob[tid].Append(buf);
            }
			for(int i=0;i<MaxClients;i++)
			{
				if( i!=clientid && i!=tid && myClients[i]!=null )
				{
					if((myClients[i].Ticket & ElroZa.Interfaces.TicketOptions.HandleW)==ElroZa.Interfaces.TicketOptions.HandleW)
						gob[i].Append(buf);
				}
			}
		}

		/// <summary>
		/// Global delivery to every admitted user, the sender included, who is in the sender's room
		/// or whose room does not block the sender's nickname on channel 4.
		/// </summary>
		private static void SendtoGlobal(int clientid, string content)
		{
			byte[] buf=System.Text.Encoding.Default.GetBytes(content);
			for(int i=0;i<MaxClients;i++)
			{
				if( myClients[i]!=null && myClients[i].Allowed)
				{
					if(
						myClients[i].Roomid == myClients[clientid].Roomid 
						|| IsChannelAllowed(myClients[i].Roomid,4,myClients[clientid].Nickname)
						)
						gob[i].Append(buf);
				}
			}
		}

		/// <summary>
		/// Sends to every user when roomid is -1, otherwise to one room; allowall includes users
		/// still waiting for admission. Nothing is sent while the engine is not Running.
		/// </summary>
		private static void SendtoSysChan(int roomid, string content,bool allowall)
		{
			if(!IsEngineRunning)
				return;//abort
			byte[] buf=System.Text.Encoding.Default.GetBytes(content);
			for(int i=0;i<MaxClients;i++)
			{
				if( myClients[i]!=null && (allowall || myClients[i].Allowed))
				{
					if(roomid==-1)
						gob[i].Append(buf);
					else
						if(myClients[i].Roomid == roomid )
						gob[i].Append(buf);
				}
			}
		}

		/// <summary>
		/// Room delivery, once each: the sender always, the target if admitted (even in another
		/// room), and every other admitted user of the room.
		/// </summary>
		private static void SendtoRoom(int roomid, int clientid, int tid, string content)
		{
			// find 
			byte[] buf=System.Text.Encoding.Default.GetBytes(content);
            if (myClients[clientid] != null)
            {
                gob[clientid].Append( buf );
            }
            if( tid!=c_NoSlot && tid!=clientid && myClients[tid]!=null && myClients[tid].Allowed )
            {
                gob[tid].Append( buf );
            }
			for(int i=0;i<MaxClients;i++)
			{
				if( i!=clientid && i!=tid && myClients[i]!=null && myClients[i].Roomid == roomid && myClients[i].Allowed)
				{
						gob[i].Append( buf );
				}
			}
		}

		/// <summary>
		/// Private delivery: echoed to the sender, and given to an admitted target who is in the
		/// same room or whose room does not block the sender on the private channel.
		/// </summary>
		private static void SendtoPrv(int clientid, int tid, string content)
		{
			byte[] buf=System.Text.Encoding.Default.GetBytes(content);
            if (myClients[clientid] != null)
            {
                gob[clientid].Append(buf);
            }
			if( tid!=c_NoSlot && tid!=clientid && myClients[tid]!=null && myClients[tid].Allowed)		
			{
				if( myClients[tid].Roomid == myClients[clientid].Roomid || IsChannelAllowed(myClients[tid].Roomid,0,myClients[clientid].Nickname) )
				gob[tid].Append( buf );
			}
		}

		#endregion

		/// <summary>
		/// Returns a snapshot of the existing rooms as Room descriptors, using the array index as
		/// the id.
		/// </summary>
		public static ArrayList EnumRoom()
		{ 
			ArrayList al=new ArrayList(10);
			lock(SyncRoot)
			{
				for(int i=0;i<myRooms.Length;i++)
				{
					if(myRooms[i]!=null)
					{
						ElroZa.Interfaces.Room r=new ElroZa.Interfaces.Room(i,myRooms[i].RoomName,myRooms[i].IsClosed,myRooms[i].CurrentClients,myRooms[i].ExternalID);
						al.Add(r);
					}
				}
			}
			return al;
		}

		/// <summary>
		/// Creates a room when id is out of range or free; otherwise renames and updates the
		/// existing room. A new room goes into the first free index, and when none is free the
		/// array grows by ServerDefault.ROOMSTEP, so with ten rooms in use the new one lands at
		/// index 10. The id argument only decides between create and modify. A blank name becomes
		/// "(Unnamed)".
		/// </summary>
		public static void CreateRoom(int id, string name, int extid, bool isclosed)
		{
			if( name==null || name.Trim()=="")
				name="(Unnamed)";
			name=name.Trim();
			lock(SyncRoot)
			{

			if(id<0 || myRooms.Length<=id || myRooms[id]==null)
			{
				// Create
				// finds empty room
				int newslot=-1;
				for( int i=0;i<myRooms.Length;i++)
				{
					if(myRooms[i]==null)
					{
						newslot=i;
						break;
					}
				}
				// check room array filled up?
				if(newslot==-1)
				{
					// expand arary
					newslot=myRooms.Length;
					ChatRoom[] newarr=new ChatRoom[newslot+ServerDefault.ROOMSTEP];
					myRooms.CopyTo(newarr,0);
					myRooms=newarr;
				}
				myRooms[newslot]=new ChatRoom(name,isclosed,extid);
			}
			else
			{
				// Modify
				myRooms[id].RoomName=name;
				myRooms[id].IsClosed=isclosed;
				myRooms[id].ExternalID=extid;
			}


			}
		}

		/// <summary>
		/// Logs out every user of the room without notices, then frees its index.
		/// </summary>
		public static void DeleteRoom(int id)
		{
			lock(SyncRoot)
			{
				if(id>=0 && id<myRooms.Length && myRooms[id]!=null)
				{
					EmptyRoom(id);
					myRooms[id]=null;
				}
			}
		}

		/// <summary>
		/// Clears users without leave notices: those of room id, or every user when id is -1. It
		/// then sets that room's count to zero. The callers shown hold SyncRoot.
		/// </summary>
		private static void EmptyRoom(int id)
		{		
			if(id==-1 || (id<myRooms.Length && myRooms[id]!=null))
			{
				if(myClients!=null)
				{
					for(int i=0;i<myClients.Length;i++)
					{
						if(myClients[i]!=null)
						{
							if(id==-1 || myClients[i].Roomid==id)
							{
								ClearClient(i,false);
							}
						}
					}
					if( id!=-1)
						myRooms[id].CurrentClients=0;
				}
			}
		}

		/// <summary>
		/// Registers the event-log source the first time it is needed.
		/// </summary>
		private static void InitEventLog()
		{
			if(!EventLog.SourceExists(ServerDefault.EVENTLOGSOURCE))
			{
				EventLog.CreateEventSource(ServerDefault.EVENTLOGSOURCE,"");
			}
		}


		/// <summary>
		/// Loads remoting settings from Engine.exe.config in the application folder, trying up to
		/// six times, 3 seconds apart. Failures are written to the event log. Afterwards
		/// RemotingInited records the outcome, so a failed setup is tried again on the next
		/// ResetEngine.
		/// </summary>
		private static void InitRemoting()
		{
			if( !RemotingInited)
			{
				bool good=true;			
				RemotingInited=true;
				EventLog log=new EventLog("",".",ServerDefault.EVENTLOGSOURCE);
				string root=AppDomain.CurrentDomain.BaseDirectory;
				for(int i=6;i>0;i--)//6 attempts
				{
					try
					{
						RemotingConfiguration.Configure(Path.Combine( root, @"Engine.exe.config"));
						good=true;
					}
					catch(Exception e)
					{
						log.WriteEntry( e.Message,EventLogEntryType.Error,1);
						good=false;
					}
					if(good)
						break;
					Thread.Sleep(3000);
				}
				if(!good)
				{
					log.WriteEntry("Unable to config .Net Remoting after 6 attempts.",EventLogEntryType.Error,1);
				}
				log.Close();
				RemotingInited=good;
			}
		}

		#region config file load/save
		/// <summary>
		/// Writes a filter pattern as the value attribute. An unset pattern leaves the element
		/// empty, and LoadConfig then skips it.
		/// </summary>
		private static void RenderAsXml(string reg, System.Xml.XmlDocument con, System.Xml.XmlNode c)
		{
			if( reg!=null)
			{
				XmlAttribute xa=con.CreateAttribute("value");
				xa.Value=reg;
				c.Attributes.Append(xa);
			}
		}
		/// <summary>
		/// Writes unexpired entries in hex: value, expiry in DateTime ticks, and mask, each with at
		/// least eight digits. CfgFillTimeoutInt64 parses the same format.
		/// </summary>
		private static void RenderAsXml(TimeoutInt64[] arr, System.Xml.XmlDocument con, System.Xml.XmlNode c)
		{
			foreach(TimeoutInt64 ips in arr)
			{
				if(ips.timeout > DateTime.Now )
				{
					//valid
					XmlNode xn=con.CreateNode(XmlNodeType.Element, "item","");
					XmlAttribute xa=con.CreateAttribute("value");
					xa.Value=ips.val.ToString("x8");
					xn.Attributes.Append(xa);
					xa=con.CreateAttribute("expires");
					xa.Value=ips.timeout.Ticks.ToString("x8");
					xn.Attributes.Append(xa);
					xa=con.CreateAttribute("mask");
					xa.Value=ips.mask.ToString("x8");
					xn.Attributes.Append(xa);
					c.AppendChild(xn);
				}
			}
		}
		/// <summary>
		/// Writes unexpired names with their expiry ticks in hex, the format CfgFillTimeoutString
		/// reads.
		/// </summary>
		private static void RenderAsXml(TimeoutString[] arr, System.Xml.XmlDocument con, System.Xml.XmlNode c)
		{
			foreach(TimeoutString nams in arr)
			{
				if(nams.timeout > DateTime.Now )
				{
					//valid
					XmlNode xn=con.CreateNode(XmlNodeType.Element, "item","");
					XmlAttribute xa=con.CreateAttribute("value");
					xa.Value=nams.str;
					xn.Attributes.Append(xa);
					xa=con.CreateAttribute("expires");
					xa.Value=nams.timeout.Ticks.ToString("x8");
					xn.Attributes.Append(xa);
					xn.Attributes.Append(xa);
					c.AppendChild(xn);
				}
			}
		}

		/// <summary>
		/// Reads EngineRuntime.config once per process, under SyncRoot. Defaults are set first,
		/// then each child of ServerSettings is applied by element name; flags such as KeepAlive
		/// and DisableCache act by their presence alone. An exception stops the remaining elements
		/// and is written to the event log, leaving the settings already read in place. Rooms
		/// listed in the file are added through CreateRoom.
		/// </summary>
		private static void LoadConfig()
		{
			if(!ConfigRead)
			{
				lock(SyncRoot)
				{
					fcm.SetRootDir(ServerDefault.WEBROOT);

					//startup configuration

					// log event
					EventLog log=new EventLog("",".",ServerDefault.EVENTLOGSOURCE);

					ConfigRead=true;//no matter succeeded or not, read only once, or DoS
					int i=0;
					string root=System.AppDomain.CurrentDomain.BaseDirectory;

					// read from EngineRuntime.config
					FileInfo fi=new FileInfo(Path.Combine(root,ServerDefault.RUNTIMECONFIG));
					XmlDocument xd=new XmlDocument();
					xd.XmlResolver=null;
						
					InternalVerifier.Disabled=false;
					fcm.EnableCache=true;
					KeepAlive=false;

					if(fi.Exists)
					{
						TextReader tr=null;
						try
						{
							tr=fi.OpenText();
							xd.Load(tr);
							if(xd["ServerSettings"]!=null)
							{
								i=0;
								foreach(XmlNode xn in xd["ServerSettings"])
								{
									string key;
									key=xn.Name;
									switch( key )
									{
									case "MySn":
					if(xn.Attributes["value"]!=null)
						mySn=xn.Attributes["value"].Value;
										break;
									case "RootDir":
					if(xn.Attributes["value"]!=null)
						fcm.SetRootDir(xn.Attributes["value"].Value);
										break;
									case "LogDir":
					if(xn.Attributes["value"]!=null)
						sLog.Open(xn.Attributes["value"].Value );
										break;
									case "LisentingIP":
					if(xn.Attributes["value"]!=null)
						ListeningIP= xn.Attributes["value"].Value;
										break;
									// An unreadable port becomes 0, which ResetEngine rejects.
									case "Port":
						try
						{
							ListeningPort=Convert.ToInt32(xn.Attributes["value"].Value);
						}
						catch
						{
							ListeningPort=0;
						}
										break;
									case "KeepAlive":
						KeepAlive=true;
										break;
									case "DisableCache":
						fcm.EnableCache=false;
										break;
									// Keeps at most ten redirect elements, in document order; each
									// position is counted even when its value attribute is
									// missing.
									case "LogonRedirect":
						i=0;
						foreach(XmlNode xn2 in xn.ChildNodes)
						{
							if(xn2.Name=="redirect" )
							{
								if(i>=10)
									break;
								if(xn2.Attributes["value"]!=null)
									RedirectUrls[i]=xn2.Attributes["value"].Value;
								i++;
							}
						}
										break;
									// A MaxClients read from the file is overwritten by
									// ResetEngine.
									case "MaxClients":
						try
						{
							MaxClients=Convert.ToInt32(xn.Attributes["value"].Value);
						}
						catch
						{
							MaxClients=0;
						}
										break;
									case "NextCID":
						try
						{
							NextCID=Convert.ToInt32(xn.Attributes["value"].Value);
						}
						catch
						{
							NextCID=0;
						}
										break;
									case "LogFilter":
					{
						int lf=65535;
						try
						{
							lf=Convert.ToInt32(xn.Attributes["value"].Value);
						}
						catch
						{
							lf=65535;
						}
						sLog.LogFilter=lf;
					}
										break;
									// Each room element needs dispName and extID. An empty name
									// becomes "Room" plus its position among accepted rooms, and
									// an unparsable extID becomes -1.
									case "Rooms":
						i=0;
						foreach(XmlNode xn2 in xn.ChildNodes)
						{
							if(xn2.Name=="room" && xn2.Attributes["dispName"]!=null && xn2.Attributes["extID"]!=null)
							{
								string name=xn2.Attributes["dispName"].Value;
								if(name=="")
									name="Room"+i;
								int id=-1;
								try
								{
									id=Convert.ToInt32(xn2.Attributes["extID"].Value);
								}
								catch
								{
									id=-1;
								}
								CreateRoom(ChatRoom.c_InvalidRoom,name,id, false);
								i++;
							}
						}
										break;
									case "StrictlyBanned":
					if(xn.Attributes["value"]!=null)
						RegStrictly=xn.Attributes["value"].Value;
										break;
									case "PrivatelyBanned":
						if(xn.Attributes["value"]!=null)
							RegPrivately=xn.Attributes["value"].Value;
										break;
									case "PubliclyBanned":
						if(xn.Attributes["value"]!=null)
							RegPublicly=xn.Attributes["value"].Value;
										break;
									case "RefusedIPs":
										CfgFillTimeoutInt64(xn,RefusedIPs);
										break;
									case "RestrictedIPs":
										CfgFillTimeoutInt64(xn,RestrictedIPs);
										break;
									case "BannedIDs":
										CfgFillTimeoutInt64(xn,BannedIDs);
										break;
									case "BannedNames":
										CfgFillTimeoutString(xn,BannedNames);
										break;
									case "BChanG":
										CfgFillTimeoutString(xn,BChanG);
										break;
									case "BChanW":
										CfgFillTimeoutString(xn,BChanW);
										break;
									case "BChanP":
										CfgFillTimeoutString(xn,BChanP);
										break;
									case "BChanV":
										CfgFillTimeoutString(xn,BChanV);
										break;
									// Settings for the built-in verifier and its member table.
									case "IMV":			
										foreach(XmlNode xn2 in xn.ChildNodes)
										{
											switch(xn2.Name)
											{
												case "Disabled":
													InternalVerifier.Disabled=true;
													break;
												case "DBConnStr":
													if(xn2.Attributes["value"]==null)
														break;
													MemberService.DBConnStr=xn2.Attributes["value"].Value;
													break;
												case "Table":
													if(xn2.Attributes["Name"]==null)
														break;
													MemberService.TABLENAME=xn2.Attributes["Name"].Value;
													break;
												case "Nick":
													if(xn2.Attributes["FieldName"]==null)
														break;
													MemberService.FN_NICK=xn2.Attributes["FieldName"].Value;
													break;
												case "Pass":
													if(xn2.Attributes["FieldName"]==null)
														break;
													MemberService.FN_PASS=xn2.Attributes["FieldName"].Value;
													break;
												case "Level":
													if(xn2.Attributes["FieldName"]==null)
														break;
													MemberService.FN_LEVEL=xn2.Attributes["FieldName"].Value;
													break;
												case "Ticket":
													if(xn2.Attributes["FieldName"]==null)
														break;
													MemberService.FN_TICKET=xn2.Attributes["FieldName"].Value;
													break;
												case "DisableMD5Hash":
													MemberService.MD5Hashed=false;
													break;
											}
										}
										break;
									}

								}
							}
						}
						catch(Exception e)
						{
							log.WriteEntry("Server configuration file 'EngineRuntime.config' consists of error(s). "+e.Message,EventLogEntryType.Error,1);
						}
						finally
						{
							if(tr!=null)
							{
								tr.Close();
								tr=null;
							}
						}
					}//exists
					log.Close();
				}
			}
		}


		/// <summary>
		/// Writes the runtime state back to EngineRuntime.config, replacing the file: listener,
		/// cache and log settings, redirects, counters, rooms, filter patterns, unexpired ban and
		/// channel-block entries, and the built-in verifier settings. Element names match those
		/// LoadConfig reads. A write failure is written to the event log and otherwise ignored.
		/// </summary>
		private static void SaveConfig()
		{
			// MaxClients is saved as 20.
			MaxClients=20;
			sLog.Log(ServerLog.EntryType.EngineEvent,0,0,"Saving Config");
			System.Xml.XmlDocument con=new XmlDocument();
			XmlNode r=con.CreateNode(XmlNodeType.Element,"ServerSettings","");
			con.AppendChild(r);
			if(mySn!=null)
			{
				XmlNode x=con.CreateNode(XmlNodeType.Element,"MySn","");			
				XmlAttribute xp=con.CreateAttribute("value");
				xp.Value=mySn;
				x.Attributes.Append(xp);
				r.AppendChild(x);
			}
			if(fcm.RootDir!=null)
			{
				XmlNode x=con.CreateNode(XmlNodeType.Element,"RootDir","");			
				XmlAttribute xp=con.CreateAttribute("value");
				xp.Value=fcm.RootDir;
				x.Attributes.Append(xp);
				r.AppendChild(x);
			}
			if( sLog.LogDir!=null)
			{
				XmlNode x=con.CreateNode(XmlNodeType.Element,"LogDir","");			
				XmlAttribute xp=con.CreateAttribute("value");
				xp.Value=sLog.LogDir;
				x.Attributes.Append(xp);
				r.AppendChild(x);
			}

			XmlNode x2=con.CreateNode(XmlNodeType.Element,"LisentingIP","");			
			XmlAttribute xp2=con.CreateAttribute("value");
			xp2.Value=ListeningIP;
			x2.Attributes.Append(xp2);
			r.AppendChild(x2);

			x2=con.CreateNode(XmlNodeType.Element,"Port","");			
			xp2=con.CreateAttribute("value");
			xp2.Value=ListeningPort.ToString();
			x2.Attributes.Append(xp2);
			r.AppendChild(x2);

			if(KeepAlive)
			{
				x2=con.CreateNode(XmlNodeType.Element,"KeepAlive","");			
				r.AppendChild(x2);
			}

			if(!fcm.EnableCache)
			{
				x2=con.CreateNode(XmlNodeType.Element,"DisableCache","");			
				r.AppendChild(x2);
			}

			bool ok=false;
			for(int i=0;i<RedirectUrls.Length;i++)
			{
				if(RedirectUrls[i]!=null && RedirectUrls[i]!="")
				{
					ok=true;
					break;
				}
			}
			if(ok)
			{
				x2=con.CreateNode(XmlNodeType.Element,"LogonRedirect","");
				// Once any redirect is set, all ten positions are written, empty ones as bare
				// elements, so each URL keeps its position after a reload.
				for(int i=0;i<RedirectUrls.Length;i++)
				{
					XmlNode x3=con.CreateNode(XmlNodeType.Element,"redirect","");
					if(RedirectUrls[i]!=null && RedirectUrls[i]!="")
					{
						xp2=con.CreateAttribute("value");
						xp2.Value=RedirectUrls[i];
						x3.Attributes.Append(xp2);
					}
					x2.AppendChild(x3);
				}
				r.AppendChild(x2);
			}

			x2=con.CreateNode(XmlNodeType.Element,"MaxClients","");			
			xp2=con.CreateAttribute("value");
			xp2.Value=MaxClients.ToString();
			x2.Attributes.Append(xp2);
			r.AppendChild(x2);

			x2=con.CreateNode(XmlNodeType.Element,"NextCID","");			
			xp2=con.CreateAttribute("value");
			xp2.Value=NextCID.ToString();
			x2.Attributes.Append(xp2);
			r.AppendChild(x2);

			x2=con.CreateNode(XmlNodeType.Element,"LogFilter","");			
			xp2=con.CreateAttribute("value");
			xp2.Value=sLog.LogFilter.ToString();
			x2.Attributes.Append(xp2);
			r.AppendChild(x2);

			lock(SyncRoot)
			{
				x2=con.CreateNode(XmlNodeType.Element,"Rooms","");
				if( myRooms!=null)
				{
					foreach(ChatRoom cr in myRooms)
					{
						if( cr!=null)
						{
							XmlNode x3=con.CreateNode(XmlNodeType.Element,"room","");
							XmlAttribute xp3=con.CreateAttribute("dispName");
							xp3.Value=cr.RoomName;
							x3.Attributes.Append(xp3);
							xp3=con.CreateAttribute("extID");
							xp3.Value=cr.ExternalID.ToString();
							x3.Attributes.Append(xp3);
							x2.AppendChild(x3);
						}
					}
				}
			}
			r.AppendChild(x2);


			x2=con.CreateNode(XmlNodeType.Element,"StrictlyBanned","");
			RenderAsXml(RegStrictly,con,x2);
			r.AppendChild(x2);

			x2=con.CreateNode(XmlNodeType.Element,"PrivatelyBanned","");
			RenderAsXml(RegPrivately,con,x2);
			r.AppendChild(x2);

			x2=con.CreateNode(XmlNodeType.Element,"PubliclyBanned","");
			RenderAsXml(RegPublicly,con,x2);
			r.AppendChild(x2);

			x2=con.CreateNode(XmlNodeType.Element,"RefusedIPs","");
			RenderAsXml(RefusedIPs.ContainedElements,con,x2);			
			r.AppendChild(x2);

			x2=con.CreateNode(XmlNodeType.Element,"RestrictedIPs","");
			RenderAsXml(RestrictedIPs.ContainedElements,con,x2);			
			r.AppendChild(x2);


			x2=con.CreateNode(XmlNodeType.Element,"BannedIDs","");
			RenderAsXml(BannedIDs.ContainedElements,con,x2);			
			r.AppendChild(x2);


			x2=con.CreateNode(XmlNodeType.Element,"BannedNames","");
			RenderAsXml(BannedNames.ContainedElements,con,x2);			
			r.AppendChild(x2);


			x2=con.CreateNode(XmlNodeType.Element,"BChanG","");
			RenderAsXml(BChanG.ContainedElements,con,x2);			
			r.AppendChild(x2);


			x2=con.CreateNode(XmlNodeType.Element,"BChanW","");
			RenderAsXml(BChanW.ContainedElements,con,x2);			
			r.AppendChild(x2);


			x2=con.CreateNode(XmlNodeType.Element,"BChanP","");
			RenderAsXml(BChanP.ContainedElements,con,x2);			
			r.AppendChild(x2);


			x2=con.CreateNode(XmlNodeType.Element,"BChanV","");
			RenderAsXml(BChanV.ContainedElements,con,x2);			
			r.AppendChild(x2);

			// Write InternalVerifier
			x2=con.CreateNode(XmlNodeType.Element,"IMV","");
						
			
			if(InternalVerifier.Disabled)
			{
				XmlNode x3=con.CreateNode(XmlNodeType.Element,"Disabled","");
				x2.AppendChild(x3);
			}
			if(MemberService.DBConnStr!=null && ""!=MemberService.DBConnStr)
			{
				XmlNode x3=con.CreateNode(XmlNodeType.Element,"DBConnStr","");
				XmlAttribute xp3=con.CreateAttribute("value");
				xp3.Value=MemberService.DBConnStr;
				x3.Attributes.Append(xp3);
				x2.AppendChild(x3);
			}
			if(MemberService.TABLENAME!=null && ""!=MemberService.TABLENAME)
			{
				XmlNode x3= con.CreateNode(XmlNodeType.Element,"Table","");
				XmlAttribute xp3=con.CreateAttribute("Name");
				xp3.Value=MemberService.TABLENAME;
				x3.Attributes.Append(xp3);
				x2.AppendChild(x3);
			}
			if(MemberService.FN_NICK!=null && ""!=MemberService.FN_NICK)
			{
				XmlNode x3= con.CreateNode(XmlNodeType.Element,"Nick","");
				XmlAttribute xp3=con.CreateAttribute("FieldName");
				xp3.Value=MemberService.FN_NICK;
				x3.Attributes.Append(xp3);
				x2.AppendChild(x3);
			}
			if(MemberService.FN_PASS!=null && ""!=MemberService.FN_PASS)
			{
				XmlNode x3=con.CreateNode(XmlNodeType.Element,"Pass","");
				XmlAttribute xp3=con.CreateAttribute("FieldName");
				xp3.Value=MemberService.FN_PASS;
				x3.Attributes.Append(xp3);
				x2.AppendChild(x3);
			}
			if(MemberService.FN_LEVEL!=null && ""!=MemberService.FN_LEVEL)
			{
				XmlNode x3=con.CreateNode(XmlNodeType.Element,"Level","");
				XmlAttribute xp3=con.CreateAttribute("FieldName");
				xp3.Value=MemberService.FN_LEVEL;
				x3.Attributes.Append(xp3);
				x2.AppendChild(x3);
			}
			if(MemberService.FN_TICKET!=null && ""!=MemberService.FN_TICKET)
			{
				XmlNode x3=con.CreateNode(XmlNodeType.Element,"Ticket","");
				XmlAttribute xp3=con.CreateAttribute("FieldName");
				xp3.Value=MemberService.FN_TICKET;
				x3.Attributes.Append(xp3);
				x2.AppendChild(x3);
			}
			if(!MemberService.MD5Hashed)
			{
				XmlNode x3=con.CreateNode(XmlNodeType.Element,"DisableMD5Hash","");
				x2.AppendChild(x3);
			}
			r.AppendChild(x2);

			TextWriter tr=null;
			try
			{
				string root=System.AppDomain.CurrentDomain.BaseDirectory;
				FileInfo fi=new FileInfo(Path.Combine(root,ServerDefault.RUNTIMECONFIG));
				tr=fi.CreateText();
				con.Save(tr);
			}
			catch(Exception e)
			{
				try
				{
					EventLog log=new EventLog("",".",ServerDefault.EVENTLOGSOURCE);
					log.WriteEntry( "Unable to save configuration file: EngineRuntime.config"+e.Message,EventLogEntryType.Error,2);
					log.Close();
					log=null;
				}
				catch
				{
				}
			}
			finally
			{
				if(tr!=null)
				{
					tr.Flush();
					tr.Close();
					tr=null;
				}
			}
		}
		#endregion

		#region Secured File Accessing Routines
		/// <summary>
		/// Replaces the collection with items parsed from a hex value, expiry ticks and an optional
		/// mask; expired items are dropped. A malformed item stops parsing and returns false,
		/// keeping the items read before it.
		/// </summary>
		private static bool CfgFillTimeoutInt64(XmlNode n, TimeoutInt64Collection sc)
		{
			sc.Clear();
			bool ret=true;
			foreach(XmlNode cn in n.ChildNodes)
			{
				if(cn.Name=="item" && cn.Attributes["value"]!=null && cn.Attributes["expires"]!=null)
				{
					try
					{
						long l=Convert.ToInt64(cn.Attributes["value"].Value,16);
						DateTime d=new DateTime(Convert.ToInt64(cn.Attributes["expires"].Value,16));
						if(d>DateTime.Now)
						{
							//valid bean
							if( cn.Attributes["mask"]!=null)
							{
								sc.Add(new TimeoutInt64(l,d,Convert.ToInt64(cn.Attributes["mask"].Value,16) ));
							}
							else
								sc.Add( new TimeoutInt64(l,d) );
						}
					}
					catch
					{
						ret=false;
						break;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Replaces the collection with unexpired names parsed from value and hex expiry ticks. A
		/// malformed item stops parsing and returns false, keeping the earlier items.
		/// </summary>
		private static bool CfgFillTimeoutString(XmlNode n, TimeoutStringCollection sc)
		{
			sc.Clear();
			bool ret=true;
			foreach(XmlNode cn in n.ChildNodes)
			{
				if(cn.Name=="item" && cn.Attributes["value"]!=null && cn.Attributes["expires"]!=null)
				{
					try
					{
						string l=cn.Attributes["value"].Value;
						DateTime d=new DateTime(Convert.ToInt64(cn.Attributes["expires"].Value,16));
						if(d>DateTime.Now)
						{
							//valid bean
							sc.Add( new TimeoutString(l,d) );
						}
					}
					catch
					{
						ret=false;
						break;
					}
				}
			}
			return ret;
		}
		#endregion

		#region external interface

		/// <summary>
		/// Signals the listener thread, waits a second, then up to five more seconds for the thread
		/// to end. It then clears every user, closes cpm, and saves the configuration if it was
		/// loaded. Each step checks for missing state, so it also runs before the first start.
		/// </summary>
		private static void StopEngine()
		{			
			lock(SyncRoot)
			{
				//tells the 1st thread to exit
				allDone.Set();
				
			}//unlock			
			
			//checked and ensured all clients are released (logoff)
			Thread.Sleep(1000);
			if(mLisThread!=null) 
			{
				if(mLisThread.IsAlive)
					mLisThread.Join(5000);
				mLisThread=null;
			}

			lock(SyncRoot)
			{
				EmptyRoom(-1);
			}

			// log off
			if(cpm!=null)
			{
				cpm.Close();
				cpm=null;
			}

			if(ConfigRead)
				SaveConfig();			
		}

		/// <summary>
		/// Rebuilds engine state before listening. It stops any running instance, loads the config
		/// once, sets up remoting, validates the port and picks the verifier. It then forces
		/// MaxClients to 20, adds four default rooms when none exist, and allocates fresh slot
		/// arrays and cpm. ServerInited records whether this succeeded.
		/// </summary>
		private static void ResetEngine()
		{
			bool good=true;			

			StopEngine();

			lock(SyncRoot)
			{
				InitEventLog();
				if( !ConfigRead )
				{
					LoadConfig();
				}

				InitRemoting();

				if (ListeningPort==0 || ListeningPort>65535)
				{
					good=false;
					sLog.Log(ServerLog.EntryType.EngineEvent,0,0,"Listening Port Invalid");
				}
				else
				{
					if( !InternalVerifier.Disabled)
					{
						// With the built-in verifier and no connection string, a local user store
						// is initialized and an Admin account is created with the AdminPassword
						// app setting; a failure to create it is ignored.
						if( MemberService.DBConnStr==null || MemberService.DBConnStr=="")
						{
							MemberService.InitUserDb();
							MemberService ms=new MemberService();
							// add admin, with the password that the AdminPassword setting of Engine.exe.config gives
							try
							{
								ms.CreateUser("Admin",System.Configuration.ConfigurationManager.AppSettings["AdminPassword"],int.MaxValue,100);
							}
							catch
							{
							}
						}
						rcs=new InternalVerifier();
					}
					else
					{
						// The external verifier is the first well-known client type registered for
						// IVerifier. Activator.GetObject returns a proxy without contacting the
						// remote end.
						WellKnownClientTypeEntry[] ri=RemotingConfiguration.GetRegisteredWellKnownClientTypes();
						string veri=null;
						foreach(WellKnownClientTypeEntry k in ri)
						{
							if(k.ObjectType==typeof(ElroZa.Interfaces.IVerifier))
							{
								veri=k.ObjectUrl;
								break;
							}
						}
						if(veri==null)
						{
							sLog.Log(ServerLog.EntryType.EngineEvent,0,0,"Unable to find or start IVerifier in configuration file of Engine.exe.config: Requiring WellKnownClientTypeEntry pointing to remote type of IVerifier.");
							good=false;
						}
						else
							rcs=(ElroZa.Interfaces.IVerifier)Activator.GetObject(typeof( ElroZa.Interfaces.IVerifier ),veri);						
					}
					if(MaxClients==0)
					{
						MaxClients=22;
					}
					//ilimit to supporting only 20 clients
					MaxClients=20;
                    bool revamp = false;
					for(int i=0;i<myRooms.Length;i++)
					{
						if(myRooms[i]!=null)
						{
							revamp=true;
							break;
						}
					}
					if( !revamp)
					{
						CreateRoom(ChatRoom.c_InvalidRoom,"Food & Cuisine",-1, false);
						CreateRoom(ChatRoom.c_InvalidRoom,"Art & Design",-1, false);
						CreateRoom(ChatRoom.c_InvalidRoom,"Music & Bar",-1, false);
						CreateRoom(ChatRoom.c_InvalidRoom,"Computer",-1, false);
					}
					// The slot arrays are replaced, so every slot starts empty after each reset.
					myClients=new ChatUser[MaxClients];									
					gob=new SyncBuf[MaxClients];
					for(int i=0;i<MaxClients;i++)
					{
						gob[i]=new SyncBuf(1024);
					}

					cpm=new ConnectionPointManager(MaxClients);
				}
			}

			ServerInited=good;
		}

		private static void CleanUp()
		{
			sLog.Log(ServerLog.EntryType.EngineEvent,0,0,"Memory Cleaned Up");
			sLog.Close();
		}

		/// <summary>
		/// Sets Activated and returns true for any string passed.
		/// </summary>
		public	static bool SetSn(string sn)
		{
			bool ret=true;
			Activated=ret;
			return ret;
		}

		/// <summary>
		/// Ignored while starting or stopping. ResetEngine runs on the caller's thread, and then a
		/// new thread runs StartListening.
		/// </summary>
		public	static void StartService()
		{
			if(GetEngineStatus()==EngineStatus.Starting
				||GetEngineStatus()==EngineStatus.Stopping)
				return;
			SetEngineStatus(EngineStatus.Starting);
			ResetEngine();//MUST neiter put in 2nd thread nor new thread

			mLisThread=new Thread(new ThreadStart(StartListening));
			mLisThread.Start();
		}

		/// <summary>
		/// Ignored during a transition. Stops the engine, closes the server log and reports
		/// Stopped.
		/// </summary>
		public	static void StopService()
		{
			if(GetEngineStatus()==EngineStatus.Starting
				|| GetEngineStatus()==EngineStatus.Stopping)
				return;
			SetEngineStatus(EngineStatus.Stopping);
			StopEngine();
			CleanUp();
			SetEngineStatus(EngineStatus.Stopped);
		}

		private static EngineStatus GetEngineStatus()
		{
			EngineStatus ret=EngineStatus.Stopped;
			lock(StatusSync)
			{
				ret=myStatus;
			}
			return ret;
		}

		private static void SetEngineStatus(EngineStatus s)
		{
			lock(StatusSync)
			{
				myStatus=s;
			}
		}

		/// <summary>
		/// True only in the Running state; callbacks and workers check it so they stop working
		/// during shutdown.
		/// </summary>
		public	static bool IsEngineRunning
		{
			get
			{
				EngineStatus ret=EngineStatus.Stopped;
				lock(StatusSync)
				{
					ret=myStatus;
				}
				return ret==EngineStatus.Running;
			}
		}

		#endregion
		#region core

        /// <summary>
        /// Logon failure reasons passed to HttpSocket.Redirect.
        /// </summary>
        public enum RedirectTargets 
        {
            IpDenied,
            VeriCodeDenied,
            NicknameTooLong,
            NicknameDenied,
            PubliclyDenied,
            RoomNotSpecified, 
            RoomDenied,
            VeriServerFailed,
            DuplicatedName,
            SlotNotEnough
        }

        /// <summary>
        /// Starting and Stopping make StartService and StopService return at once; only Running
        /// lets workers and callbacks act.
        /// </summary>
        public enum EngineStatus 
        {
            Starting, Running, Stopping, Stopped
        }

		/// <summary>
		/// The numeric value of each member is sent as the first argument of the client's put call.
		/// </summary>
		public enum PackType
		{
			Sync,			//0
			Alert,			//1
			Message,		//2
			UserInfo,		//3
			Notice,			//4
			Information,	//5
			Ban,			//6
			Enter,			//7
			Accept,			//8
			Leave			//9
		}
		/// <summary>
		/// Builds a script calling parent.put with type, content, speaker, target, channel, color
		/// and action. Only the content is escaped: backslashes first, so the later escapes are not
		/// doubled, then apostrophes, "&lt;/" so content cannot close the script tag, and line
		/// breaks. A Notice with "it's" gives
		/// &lt;script&gt;parent.put(4,'it\'s','','',0,0,0);&lt;/script&gt;.
		/// </summary>
		private static string RenderPack(PackType myType, string myContent, string myTalker, string myTalkto,int chan,int color, int act)
		{
			// standard: param,param,param,type
			string buf=myContent.Replace("\\","\\\\").Replace("'","\\'").Replace("</","<\\/").Replace("\r","\\r").Replace("\n","\\n");
			return "<script>parent.put("+(int)myType+",'"+buf+"','"+myTalker+"','"+myTalkto+"',"+chan+","+color+","+act+");</script>";
		}

		/// <summary>
		/// A session is valid only while Running, and only for an in-range, occupied slot whose
		/// stored key equals the cookie key.
		/// </summary>
		private static bool IsCookieValid(int cid, string key)
		{
			if(IsEngineRunning)
			{
				if(cid<0 || cid>=MaxClients)
					return false;
				if(myClients[cid]==null)
					return false;
				if(myClients[cid].ClientKey!=key)
					return false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Frees a slot. It closes the connection point, lowers the room count, logs, and empties
		/// the slot's buffer. When asked, it then tells the room, after removal, so the leaving
		/// user is not sent the notice. The room id is read before the slot is set to null.
		/// </summary>
		private static void ClearClient(int cid,bool pubnotice)
		{			
			if(myClients[cid]!=null)
			{
				string str=null;
				int rid=myClients[cid].Roomid;
				if(pubnotice)
				{
					str=RenderPack(PackType.Leave,"",myClients[cid].Nickname,"",0,0,0);
				}
                
                	cpm.Close(cid);
				myRooms[myClients[cid].Roomid].CurrentClients--;
				sLog.Log(ServerLog.EntryType.UserQuits,myClients[cid].IP,myClients[cid].VeriCode,myClients[cid].Nickname);
				myClients[cid]=null;
				gob[cid].Clear();
				if(str!=null && IsEngineRunning)	
				{
					SendtoSysChan(rid,str,false);
				}
			}
		}

        /// <summary>
        /// Shuts down and closes a socket, ignoring errors; null is accepted.
        /// </summary>
        private static void ClearSocket(Socket sock)
        {
            if (sock != null)
            {
                try
                {
                    sock.Shutdown(SocketShutdown.Both);
                    sock.Close();
                }
                catch
                {
                }
            }
        }

		#region help
		/// <summary>
		/// Checks only the given room's own block list for the channel: 1 room, 2 help, 4 global,
		/// anything else private. Returns false when the nickname is listed.
		/// </summary>
		private static bool IsChannelAllowed(int roomid, int chan, string nickname)
		{
			switch(chan)
			{
				case 1:
					// room
					if(
						myRooms[roomid].BChanP.Match(nickname)
						)
					{
						return false;
					}
					break;
				case 2:
					// help
					if( myRooms[roomid].BChanW.Match(nickname))
					{
						return false;
					}
					break;
				case 4:
					// global
					if(
						myRooms[roomid].BChanG.Match(nickname)
						)
					{
						return false;
					}
					break;
				default:
					//private
					if( myRooms[roomid].BChanV.Match(nickname))
					{
						return false;
					}
					break;
			}
			return true;
		}

		/// <summary>
		/// Adds an IP entry that expires ts from now, with the caller's mask.
		/// </summary>
		public static void BlockIPs( TimeoutInt64Collection tc, long ip, TimeSpan ts, long mask)
		{
			tc.Add(new TimeoutInt64(ip,DateTime.Now.Add(ts),mask) );
		}

		/// <summary>
		/// Returns the first slot whose nickname equals the text exactly, case-sensitive, or
		/// c_NoSlot. The callers shown hold SyncRoot.
		/// </summary>
		private static int FindClient(string nickname)
		{
			int ret=c_NoSlot;
			for(int i=0;i<MaxClients;i++)
			{
				if(myClients[i]!=null && myClients[i].Nickname==nickname)
				{
					ret=i;
					break;
				}
			}
			return ret;
		}
		#endregion
		#region interface
		public	static Version GetVersion()
		{
			return Assembly.GetEntryAssembly().GetName().Version;
		}

		/// <summary>
		/// Sends an alert or a notice to one room, or to all rooms with -1, pending users included.
		/// Empty content is ignored.
		/// </summary>
		public	static void SendNotice(int RoomId, bool SendAsAlert, string content)
		{
			if(content!=null && content!="")
			{
				string pack;
				if(SendAsAlert)
				{
					pack=RenderPack(PackType.Alert,content,"","",0,0,0);
				}
				else
					pack=RenderPack(PackType.Notice,content,"","",0,0,0);
				SendtoSysChan(RoomId, pack, true);
			}
		}
		#endregion

		#endregion
	}
}
