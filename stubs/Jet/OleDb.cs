// Stand-in for the Jet OLE DB provider behind System.Data.OleDb, which Mono does not implement.
// Only what MemberService calls; it runs the queries on the SQLite file that the Jet connection
// string's Data Source names, through Mono.Data.Sqlite. '?' placeholders bind by position.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		SmallInt = 2,
		Integer = 3,
		Binary = 128,
		VarWChar = 202
	}

	public class OleDbConnection
	{
		internal readonly SqliteConnection Inner;

		public OleDbConnection(string connectionString)
		{
			Inner = new SqliteConnection("Data Source=" + DataSource(connectionString));
		}

		/// <summary>
		/// The value of "Data Source" in a Jet connection string.
		/// </summary>
		public static string DataSource(string connectionString)
		{
			foreach (string part in connectionString.Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && string.Compare(part.Substring(0, eq).Trim(), "Data Source", true) == 0)
					return part.Substring(eq + 1).Trim();
			}
			throw new ArgumentException("No Data Source in the connection string.");
		}

		public void Open()
		{
			Inner.Open();
		}

		public void Close()
		{
			Inner.Close();
		}
	}

	public class OleDbParameter
	{
		public object Value;
	}

	public class OleDbParameterCollection
	{
		internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();

		public OleDbParameter Add(string name, OleDbType type)
		{
			OleDbParameter p = new OleDbParameter();
			Items.Add(p);
			return p;
		}
	}

	public class OleDbCommand
	{
		public string CommandText;
		public OleDbConnection Connection;
		public readonly OleDbParameterCollection Parameters = new OleDbParameterCollection();

		private SqliteCommand Prepare()
		{
			SqliteCommand cmd = new SqliteCommand(CommandText, Connection.Inner);
			foreach (OleDbParameter p in Parameters.Items)
				cmd.Parameters.Add(new SqliteParameter { Value = p.Value });
			return cmd;
		}

		public object ExecuteScalar()
		{
			object o = Prepare().ExecuteScalar();
			// Jet gives whole numbers such as COUNT(*) as Int32.
			return o is long ? (object)Convert.ToInt32(o) : o;
		}

		public int ExecuteNonQuery()
		{
			return Prepare().ExecuteNonQuery();
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(Prepare().ExecuteReader());
		}
	}

	public class OleDbDataReader
	{
		private readonly SqliteDataReader reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public string GetString(int i)
		{
			return reader.GetString(i);
		}

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			return reader.GetBytes(i, fieldOffset, buffer, bufferOffset, length);
		}

		public short GetInt16(int i)
		{
			return Convert.ToInt16(reader.GetValue(i));
		}

		public int GetInt32(int i)
		{
			return Convert.ToInt32(reader.GetValue(i));
		}

		public void Close()
		{
			reader.Close();
		}
	}
}
