/*
 * Reads one file into memory with its UTC write time and last-access time, and at construction
 * compiles a .shtm page into CompiledItem pieces: literal text runs and typed <%...%> tags.
 * WhenMatcher then links each When or WhenAny to its Else and End by index. A compiled page keeps
 * Items and leaves Buffer null.
 */
using System;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;

namespace ElroZa
{
	public class CachedFile
	{
		public readonly string FileName,RealName;
		public readonly DateTime LastWriteTime;
		public readonly byte[] Buffer;
		public readonly bool AlwaysSend;
		
		public DateTime LastAccess;
		public CompiledItem[] Items;			//For SHTM
		
		public CachedFile(string name,string realname,DateTime date,byte[] buf)
		{
			Items=null;
			AlwaysSend=false;
			FileName=name;
			RealName=realname;
			LastWriteTime=date.ToUniversalTime();
			LastAccess=DateTime.Now;
			
			if(name.EndsWith(".shtm") || (realname != null && realname.EndsWith(".shtm")))
			{
				AlwaysSend=true;
				if(buf!=null)
				{
					string content=Encoding.Default.GetString(buf);
					buf=null;
					
					ArrayList result=new ArrayList(10);
					// The capturing group keeps each tag in the split result, between the text
					// runs.
					string[] s=Regex.Split(content,@"(\<%.*?%\>)");
					content=null;
					
					Regex regCompile=new Regex(@"\<%(?<cmd>\w+)%\>|\<%(?<cmd>\w+)\((?<para>.*?)\)%\>",RegexOptions.Multiline | RegexOptions.IgnoreCase);
					for(int i=0;i<s.Length;i++)
					{
						Match result1=regCompile.Match(s[i]);
						CompiledItem ci=new CompiledItem();
							
						if(result1.Success)
						{
							int param=-1;
							try
							{
								// Para is read as hex, so when(1F) gives 31; a missing or non-hex
								// parameter leaves -1.
								param=Convert.ToInt32(result1.Result("${para}"),16);
							}
							catch
							{
								param=-1;
							}

							switch(result1.Result("${cmd}").ToLower().Trim())
							{
								case "logoncheck":
									ci.Type=CompiledItem.ItemType.LogonCheck;
									break;
								case "when":
									ci.Type=CompiledItem.ItemType.When;
									if(param < 0)
									{
										param=0;
									}
									ci.Param=param;
									break;
								case "whenany":
									ci.Type=CompiledItem.ItemType.WhenAny;
									if(param < 0)
									{
										param=0;
									}
									ci.Param=param;
									break;
								case "else":
									ci.Type=CompiledItem.ItemType.Else;
									break;
								case "end":
									ci.Type=CompiledItem.ItemType.End;
									break;
								case "insertroomradioops":
									ci.Type=CompiledItem.ItemType.InsertRoomRadioOps;
									if(param <1)
									{
										param=1;
									}
									ci.Param=param;
									break;
								case "getclientarray":
									ci.Type=CompiledItem.ItemType.GetClientArray;
									break;
								case "getcurrentroomname":
									ci.Type=CompiledItem.ItemType.GetCurrentRoomName;
									break;
								case "getroomarray":
									ci.Type=CompiledItem.ItemType.GetRoomArray;
									break;
								case "receivemessages":
									ci.Type=CompiledItem.ItemType.ReceiveMessages;
									break;
								default:
									ci.Type=CompiledItem.ItemType.Unknown;
									break;
							}
							// Tags with an unrecognised command are dropped.
							if(ci.Type!=CompiledItem.ItemType.Unknown)
							{
								result.Add(ci);
							}
						}
						else if(s[i]!="")
						{
							ci.Content=s[i];
							result.Add(ci);
						}
					}
					s=null;

					WhenMatcher(result,0);
					Items=new CompiledItem[result.Count];
					result.CopyTo(Items);
				}
			}

			Buffer=buf;
		}
		
		public WebFile GetWebFile()
		{
			return new WebFile(LastWriteTime,Buffer,Items);
		}

		/// <summary>
		/// Pairs blocks from pos: for [When, text, Else, text, End] it sets item 0's PointerElse=2
		/// and PointerEnd=4 and item 2's PointerEnd=4, while an unclosed block keeps -1. Returns
		/// the index where it stopped.
		/// </summary>
		private int WhenMatcher(ArrayList result,int pos)
		{
			int when=-1;
			int mel=-1;
			for(;pos<result.Count;pos++)
			{
				CompiledItem ci=(CompiledItem)result[pos];

				if(ci.Type == CompiledItem.ItemType.When
					|| ci.Type == CompiledItem.ItemType.WhenAny)
				{
					if(when==-1)
					{
						when=pos;
					}
					else
					{
						// A nested When is handled by a recursive call that returns at the Else or
						// End of the outer block, and the -1 lets pos++ revisit that item here;
						// for [When, When, End, End] item 1 ends at 2 and item 0 at 3.
						pos=WhenMatcher(result,pos)-1;
					}
				}
				else if(ci.Type == CompiledItem.ItemType.Else)
				{
					if(when==-1 || mel!=-1)
					{
						break;
					}
					else
					{
						mel=pos;
					}
				}
				else if(ci.Type == CompiledItem.ItemType.End)
				{
					// An End or Else with no open block belongs to the caller, so the scan stops
					// there.
					if(when==-1)
					{
						break;
					}
					else
					{
						((CompiledItem)result[when]).PointerElse=mel;
						((CompiledItem)result[when]).PointerEnd=pos;
						
						if(mel!=-1)
						{
							((CompiledItem)result[mel]).PointerEnd=pos;
						}

						when=-1;
						mel=-1;
					}
				}
			}
			return pos;
		}
	}
}
