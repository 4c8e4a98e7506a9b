/*
 * A lookup result: content, as Buffer and Length or, for compiled pages, Items; not found (Exists
 * false); or not modified (Is304 true).
 */
using System;

namespace ElroZa
{
	public class WebFile
	{
		public readonly bool Exists=true,Is304=false;
		public readonly DateTime LastWriteTime;
		public readonly byte[] Buffer;
		public readonly int Length=0;
		public readonly CompiledItem[] Items=null;

		public WebFile(DateTime date,byte[] buf,CompiledItem[] items)
		{
			LastWriteTime=date;
			if(buf!=null)
			{
				Buffer=buf;
				Length=buf.Length;
			}
			else
			{
				Items=items;
			}
		}

		public WebFile(bool exist)
		{
			Exists=false;
		}
		
		public WebFile(bool exist,bool is304)
		{
			Is304=true;
		}
	}
}
