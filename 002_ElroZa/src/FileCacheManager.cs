/*
 * Resolves request paths under one lower-cased root folder to WebFile results, keeping loaded
 * files in ServerDefault.MAXCACHESIZE slots while caching is on. GetFile serves nothing until
 * SetRootDir has found the folder, and retries a stored root on each call until then. It
 * normalises the path, finds or loads the entry, replacing the least recently accessed one when
 * full, and picks full content or a not-modified reply. CalculatePath keeps requests inside the
 * root and falls back to default documents for folders.
 */
using System;
using System.IO;

namespace ElroZa
{
	public class FileCacheManager
	{
		public bool EnableCache
		{
			get
			{
				lock(this)
				{
					return enabled;
				}
			}
			set
			{
				lock(this)
				{
					if(enabled != value)
					{
						enabled=value;
						if(!enabled)
						{
							// Disabling drops every cached entry, so turning caching back on
							// starts empty.
							files=new CachedFile[ServerDefault.MAXCACHESIZE];
						}
					}
				}
			}
		}

		public string RootDir
		{
			get
			{
				lock(this)
				{
					return rootdir;
				}
			}
		}

		public void SetRootDir(string newdir)
		{
			lock(this)
			{
				if(newdir != null)
				{
					// For example " C:\Web\ " becomes "c:\web", the form CalculatePath compares
					// full paths against.
					newdir=newdir.Trim().TrimEnd('/','\\').ToLower();
					if(!Directory.Exists(newdir))
					{
						init=false;
					}
					else
					{
						if(newdir != rootdir || files == null)
						{
							files=new CachedFile[ServerDefault.MAXCACHESIZE];
						}
						init=true;
					}
					// The root is stored even when the folder is missing, so GetFile can retry it
					// later.
					rootdir=newdir;
				}
				else
				{
					init=false;
					rootdir=null;
				}
			}
		}

		public WebFile GetFile(string name,DateTime LastGetTime)
		{	
			if(!init)
			{
				if(rootdir != null)
				{
					SetRootDir(rootdir);
				}
				if(!init)
				{
					return new WebFile(false);
				}
			}

			WebFile result=null;
			// /chat/room.htm becomes chat\room.htm, the form stored in FileName.
			name=name.Replace("/","\\").TrimStart('\\').TrimEnd('\\');
			
			if(enabled)
			{
				int fileoffset=-1;
				lock(this)
				{
					int i;
					for(i=0;i<ServerDefault.MAXCACHESIZE;i++)
					{
						if(files[i] !=null)
						{
							// RealName lets a request for chat\index.htm hit the entry cached for
							// chat.
							if(files[i].FileName == name
								|| files[i].RealName == name)
							{
								fileoffset=i;
								break;
							}
						}
					}

					if(fileoffset == -1)
					{
						string real=null;
						FileInfo fi=CalculatePath(name,out real);
						if(fi != null)
						{
							byte[] buf=ReadFile(fi);

							if(fileoffset == -1)
							{
								for(i=0;i<ServerDefault.MAXCACHESIZE;i++)
								{
									if(files[i] == null)
									{
										fileoffset=i;
										break;
									}
								}
							}
							
							if(fileoffset == -1)
							{
								// No slot is free here, so the entry with the oldest LastAccess is
								// replaced.
								DateTime oldest=DateTime.Now;
								for(i=0;i<ServerDefault.MAXCACHESIZE;i++)
								{
									if(files[i].LastAccess < oldest)
									{
										fileoffset=i;
										oldest=files[i].LastAccess;
									}
								}
							}

							files[fileoffset]=new CachedFile(name,real,fi.LastWriteTime,buf);
						}
					}

					if(fileoffset == -1)
					{
						result=new WebFile(false);
					}
					else
					{
						files[fileoffset].LastAccess=DateTime.Now;
						// The cached copy is not compared with the disk again; .shtm pages,
						// requests without If-Modified-Since, and files written after it get
						// content, otherwise a 304.
						if(files[fileoffset].AlwaysSend || LastGetTime == DateTime.MinValue
							|| files[fileoffset].LastWriteTime > LastGetTime)
						{
							result=files[fileoffset].GetWebFile();
						}
						else
						{
							result=new WebFile(true,true);
						}
					}
				}
			}
			else
			{
				string real=null;
				FileInfo fi=CalculatePath(name,out real);
				if(fi==null)
				{
					result=new WebFile(false);
				}
				else if(fi.FullName.ToLower().EndsWith(".shtm")
					||  LastGetTime == DateTime.MinValue
					|| fi.LastWriteTime.ToUniversalTime() > LastGetTime)
				{
					// A throwaway CachedFile still compiles .shtm pages when caching is off.
					CachedFile cf=new CachedFile(name,real,fi.LastWriteTime,ReadFile(fi));
					result=cf.GetWebFile();
				}
				else
				{
					result=new WebFile(true,true);
				}
			}

			return result;
		}

		private byte[] ReadFile(FileInfo fi)
		{
			byte[] buf=null;
			FileStream fs=null;
			// Empty files and read failures give a null buffer.
			if(fi.Length > 0)
			{
				try
				{
					fs=new FileStream(fi.FullName,FileMode.Open,FileAccess.Read,FileShare.Read,1,false);
					buf=new byte[fi.Length];
					fs.Read(buf,0,(int)fi.Length);
				}
				catch
				{
					buf=null;
				}
				finally
				{
					if(fs != null)
					{
						fs.Close();
						fs=null;
					}
				}
			}
			return buf;
		}
		
		/// <summary>
		/// Returns the file for filename, or the first existing of six default documents if it
		/// names a folder, with real set to that default's path relative to the root; null when
		/// none exists. Paths that fail to resolve or lie outside the root are treated as the root
		/// itself.
		/// </summary>
		private FileInfo CalculatePath(string filename,out string real)
		{
			real=null;
			string file=null;
			FileInfo fi=null;

			lock(rootdir)
			{
				file=Path.Combine(rootdir,filename);
				try
				{
					file=Path.GetFullPath(file);
				}
				catch
				{
					file=rootdir;
					filename="";
				}
				// Compares against the lower-cased root, so the full path must share its letter
				// case; the separator keeps out a sibling folder whose name begins with the root's.
				if(file!=rootdir && !file.StartsWith(rootdir+Path.DirectorySeparatorChar))
				{
					file=rootdir;
					filename="";
				}

				fi=new FileInfo(file);
				if(!fi.Exists)
				{
					real=Path.Combine(filename,"index.htm");
					string file1=Path.Combine(rootdir,real);
					fi=new FileInfo(file1);
					if(!fi.Exists)
					{
						real=Path.Combine(filename,"index.html");
						file1=Path.Combine(rootdir,real);
						fi=new FileInfo(file1);
						if(!fi.Exists)
						{
							real=Path.Combine(filename,"default.htm");
							file1=Path.Combine(rootdir,real);
							fi=new FileInfo(file1);
							if(!fi.Exists)
							{
								real=Path.Combine(filename,"default.html");
								file1=Path.Combine(rootdir,real);
								fi=new FileInfo(file1);
								if(!fi.Exists)
								{
									real=Path.Combine(filename,"index.shtm");
									file1=Path.Combine(rootdir,real);
									fi=new FileInfo(file1);
									if(!fi.Exists)
									{
										real=Path.Combine(filename,"default.shtm");
										file1=Path.Combine(rootdir,real);
										fi=new FileInfo(file1);
										if(!fi.Exists)
										{
											fi=null;
											real=null;
										}
									}
								}
							}
						}
					}
				}
			}

			return fi;
		}

		//globals
		private CachedFile[] files=null;
		private string rootdir=null;
		private bool enabled=true,init=false;
	}
}
