/*
 * Accumulates a script element that calls parent.pl with a title and an array of three-string
 * arrays, one per Add call, for output into a page.
 */
using System;
using System.Text;

namespace ElroZa
{
	internal class ListBuilder
	{
		private StringBuilder sb;
		private bool prefixed=false;

		private ListBuilder()
		{
		}

		public ListBuilder(string title)
		{
			sb = new StringBuilder(512);
			sb.Append("<script>parent.pl(\"");
			sb.Append(title);
			sb.Append("\",");
			sb.Append("new Array(");
		}

		/// <summary>
		/// Appends the closing text to the buffer itself, so call it once, after every Add.
		/// </summary>
		public override string ToString()
		{
			sb.Append("))</script>");
			return sb.ToString();
		}

		public void Add(string name,string comment,string suffix)
		{
			if (prefixed)
				sb.Append(",");

			sb.Append("new Array('");
			sb.Append(name);
			sb.Append("','");
			sb.Append(comment.Replace("'", "\\'"));
			sb.Append("','");
			sb.Append(suffix.Replace("'", "\\'"));
			sb.Append("')");
			prefixed = true;
		}
	}
}
