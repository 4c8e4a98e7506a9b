/*
 * Holds what HttpSocket parses from one request: method, lower-cased path without query,
 * Keep-Alive flag, If-Modified-Since in UTC with DateTime.MinValue meaning absent, the cookie
 * header and POST form fields. The constants are ParseVeriCode's results for a bad code and a
 * missing cookie.
 */
using System;
using System.Collections.Specialized;

namespace ElroZa
{
	public class HttpRequest
	{
		public const int INVALIDVERICODE=0;
		public const int UNAVAILABLE=-1;

		private string path;
		private string method;
		private bool conn=false;
		private DateTime ifmod=DateTime.MinValue;
		private NameValueCollection form=new NameValueCollection();
		private string cookies;

		public bool	 KeepAlive
		{
			get
			{
				return conn;
			}
			set
			{
				conn=value;
			}
		}

		public string RequestPath
		{
			get
			{
				return path;
			}
			set
			{
				path=value;
			}
		}
	
		public string Method
		{
			get
			{
				return method;
			}
			set
			{
				method=value;
			}
		}
		
		public DateTime IfModSince
		{
			get
			{
				return ifmod;
			}
			set
			{
				ifmod=value;
			}
		}

		public NameValueCollection RequestForm
		{
			get
			{
				return form;
			}
		}

		public string Cookies
		{
			get
			{
				return cookies;
			}
			set
			{
				cookies=value;
			}
		}
	}
}
