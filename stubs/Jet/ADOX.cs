// Stand-in for Microsoft's ADOX COM library (the Jet/Access catalog), which cannot be had under Mono.
// Only what MemberService.InitUserDb calls; it creates the member database as an SQLite file
// through Mono.Data.Sqlite.
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace ADOX
{
	public enum DataTypeEnum
	{
		adSmallInt = 2,
		adInteger = 3,
		adVarWChar = 202,
		adVarBinary = 204
	}

	public interface Catalog
	{
		void Create(string connectString);
		Tables Tables { get; }
	}

	public class CatalogClass : Catalog
	{
		private Tables tables;

		public void Create(string connectString)
		{
			string file = System.Data.OleDb.OleDbConnection.DataSource(connectString);
			SqliteConnection.CreateFile(file);
			tables = new Tables(file);
		}

		public Tables Tables
		{
			get { return tables; }
		}
	}

	public class Tables
	{
		private readonly string file;

		internal Tables(string file)
		{
			this.file = file;
		}

		public void Append(Table table)
		{
			table.File = file;
			table.Execute("CREATE TABLE [" + table.Name + "] (" + table.Columns.Definition() + ")");
		}
	}

	public class Table
	{
		public string Name;
		public readonly Columns Columns = new Columns();
		public readonly Indexes Indexes;
		internal string File;

		public Table()
		{
			Indexes = new Indexes(this);
		}

		internal void Execute(string sql)
		{
			using (SqliteConnection conn = new SqliteConnection("Data Source=" + File))
			{
				conn.Open();
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
					cmd.ExecuteNonQuery();
			}
		}
	}

	public class Index
	{
		public string Name;
		public bool Unique;
		public bool PrimaryKey;
		public readonly Columns Columns = new Columns();
	}

	public class Indexes
	{
		private readonly Table table;

		internal Indexes(Table table)
		{
			this.table = table;
		}

		public void Append(Index index, object columns)
		{
			table.Execute("CREATE " + (index.Unique || index.PrimaryKey ? "UNIQUE " : "") + "INDEX [" + index.Name
				+ "] ON [" + table.Name + "] (" + index.Columns.Names() + ")");
		}
	}

	public class Columns
	{
		private readonly List<string> names = new List<string>();
		private readonly List<string> types = new List<string>();

		public void Append(string name, DataTypeEnum type, int size)
		{
			names.Add(name);
			switch (type)
			{
				case DataTypeEnum.adVarWChar:
					// Jet compares text without regard to case.
					types.Add("NVARCHAR(" + size + ") COLLATE NOCASE");
					break;
				case DataTypeEnum.adVarBinary:
					types.Add("BLOB");
					break;
				case DataTypeEnum.adSmallInt:
					types.Add("SMALLINT");
					break;
				default:
					types.Add("INTEGER");
					break;
			}
		}

		internal string Names()
		{
			return "[" + string.Join("], [", names) + "]";
		}

		internal string Definition()
		{
			string[] cols = new string[names.Count];
			for (int i = 0; i < cols.Length; i++)
				cols[i] = "[" + names[i] + "] " + types[i];
			return string.Join(", ", cols);
		}
	}
}
