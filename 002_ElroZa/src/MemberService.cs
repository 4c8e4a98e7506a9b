/*
 * Stores chat members (nick, password, level and ticket) in a local database file reached through
 * OLE DB. InitUserDb must run first: it builds the connection string and, if the file is missing,
 * creates the database with one table keyed on nick. Instances made while DBConnStr is null have
 * no connection, and the members that check for it throw. Each operation opens the shared
 * connection, runs one parameterized command and closes it again. Passwords are stored either as a
 * 16-byte MD5 digest of their UTF-16 text or as plain text, as MD5Hashed chooses.
 */
using System;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Data.OleDb;
using System.Collections.Specialized;
using ElroZa.Interfaces;

namespace ElroZa
{
	public class MemberService : MarshalByRefObject , IMemberService
	{
		#region dbschema

		/// <summary>
		/// Null or empty until InitUserDb sets it; it is reset to null if database creation fails,
		/// which leaves later instances without a connection.
		/// </summary>
		public static string DBConnStr = null;
		/// <summary>
		/// MD5Hashed must hold the same value when the file is created and when passwords are
		/// written or read, because it decides both the pass column type and how values are
		/// compared.
		/// </summary>
		public static bool MD5Hashed = true;
		public static string TABLENAME = "flexmembers";
		public static string FN_NICK = "nick";
		public static string FN_PASS = "pass";
		public static string FN_LEVEL = "mng_level";
		public static string FN_TICKET = "ticket";
		
		#endregion

		public static void InitUserDb()
		{
			if(DBConnStr == null || DBConnStr == "")
			{
				string fn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServerDefault.USERDB );
				DBConnStr = "Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=;Data Source=" + fn + ";Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";

				// The database file and table are created only when the file is absent; an
				// existing file is used as it is, with no schema check.
				if(!File.Exists(fn))
				{
					try
					{
						string cnnstri; 
						cnnstri ="Provider=Microsoft.JET.OLEDB.4.0;Data Source =" + fn; 
						ADOX.Catalog dbcat = new ADOX.CatalogClass();
						dbcat.Create(cnnstri); 
						//Create tables 
						ADOX.Table tblMembers = new ADOX.Table(); 
						tblMembers.Name = TABLENAME; 
						tblMembers.Columns.Append(FN_NICK, ADOX.DataTypeEnum.adVarWChar, 11); 
						if(MD5Hashed)
							tblMembers.Columns.Append(FN_PASS, ADOX.DataTypeEnum.adVarBinary, 16);
						else
							tblMembers.Columns.Append(FN_PASS, ADOX.DataTypeEnum.adVarWChar, 12);
						tblMembers.Columns.Append(FN_LEVEL, ADOX.DataTypeEnum.adSmallInt, 2);
						tblMembers.Columns.Append(FN_TICKET, ADOX.DataTypeEnum.adInteger, 4);
						dbcat.Tables.Append(tblMembers); 
						ADOX.Index index = new ADOX.Index(); 
						index.Name = "UniqueID"; index.Unique = true;
						index.PrimaryKey = true;
						index.Columns.Append(FN_NICK,ADOX.DataTypeEnum.adVarWChar,11); 
						tblMembers.Indexes.Append(index,null); 

						dbcat = null;
						tblMembers = null;
						GC.Collect();

						System.Threading.Thread.Sleep(100);
					}
					catch(Exception e)
					{
						// Creation errors go to the event log under the engine's source, and
						// DBConnStr is cleared so that no instance gets a connection.
						System.Diagnostics.EventLog log = new System.Diagnostics.EventLog("", ".", ServerDefault.EVENTLOGSOURCE);
						log.WriteEntry("Error creating member database:" + e.Message, System.Diagnostics.EventLogEntryType.Error, 1);
						log.Close();
						log = null;
						DBConnStr = null;
					}
				}
			}
		}

		private OleDbConnection myConn = null;

		public MemberService()
		{
			// The connection object is created but not opened; each method below opens and closes
			// it around its own command.
			if(DBConnStr != null)
			{
				myConn = new OleDbConnection( DBConnStr );
			}
		}

		#region interface implementation

		public bool UserExists( string nick )
		{
			int tot = 0;

			if(null == myConn)
				throw new Exception("Database connection unavailable.");

			OleDbCommand cmd = new OleDbCommand();

			
			cmd.CommandText = "SELECT COUNT(*) FROM " + TABLENAME + " WHERE " + FN_NICK + " = ?";
			cmd.Connection = myConn;
			// OLE DB parameters are positional, so the order of Parameters.Add calls must match
			// the order of the ? markers, not their names.
			cmd.Parameters.Add(FN_NICK, OleDbType.VarWChar	).Value = nick;
			myConn.Open();
			try
			{
				tot = (int)cmd.ExecuteScalar(); 
			}
			finally
			{
				myConn.Close();
			}
			return (tot > 0);
		}

		public void CreateUser(string nick, string pass, int ticket, int level)
		{
			if(null == myConn)
				throw new Exception("Database connection unavailable.");

			// Duplicates are refused here with an exception; the unique primary-key index on nick
			// that InitUserDb creates also rejects them at insert.
			if(UserExists(nick))
				throw new Exception("Nick already registered.");

			OleDbCommand cmd = new OleDbCommand();

			cmd.CommandText = "INSERT INTO " + TABLENAME + 
				"(" + FN_NICK + ", " + FN_PASS + ", " + FN_LEVEL + "," + FN_TICKET + ") VALUES (?,?,?,?)";
			cmd.Connection = myConn;
			cmd.Parameters.Add(FN_NICK, OleDbType.VarWChar).Value = nick;

			if(MD5Hashed)
				cmd.Parameters.Add(FN_PASS, OleDbType.Binary).Value = MD5hash(pass);
			else
				cmd.Parameters.Add(FN_PASS, OleDbType.VarWChar).Value = pass;
			
			cmd.Parameters.Add(FN_LEVEL, OleDbType.SmallInt).Value = level;
			cmd.Parameters.Add(FN_TICKET, OleDbType.Integer).Value = ticket;
			myConn.Open();
			try
			{
				cmd.ExecuteNonQuery();
			}
			finally
			{
				myConn.Close();
			}
		}
		
		public bool GetUser(string nick, string pass, out bool passcorrect, out int ticket, out int level)
		{
			if(null == myConn)
				throw new Exception("Database connection unavailable.");

			bool ret = false;
			ticket = 0;
			level = 0;
			passcorrect = false;
			OleDbCommand cmd = new OleDbCommand();
			cmd.CommandText = "SELECT " + FN_NICK + ", " + FN_PASS + ", " + FN_LEVEL + ", " + FN_TICKET +
				" FROM " + TABLENAME + " WHERE (" + FN_NICK + " = ?)";
			cmd.Connection = myConn;
			cmd.Parameters.Add(FN_NICK, OleDbType.VarWChar).Value = nick;
			OleDbDataReader dr = null;

			try
			{
				// Only the first matching row is read, and since nick is the unique key at most
				// one row exists.
				myConn.Open();
				dr = cmd.ExecuteReader();

				if(dr.Read())
				{
					ret = true;
					nick = dr.GetString(0);
					// A null password skips verification and counts as correct, so callers can
					// fetch level and ticket by nick alone.
					if(pass != null)
					{
						if(MD5Hashed)
						{
							byte[] ba = new byte[16];
							// Reads exactly 16 digest bytes from the pass column into ba for
							// VerifyPass to compare.
							dr.GetBytes(1, 0, ba, 0, ba.Length);
							passcorrect = VerifyPass(pass, ba);
						}
						else
						{
							string db = dr.GetString(1);
							passcorrect = (pass.Equals( db ));
						}
					}
					else
						passcorrect = true;

					level = dr.GetInt16(2);
					ticket = dr.GetInt32(3);
				}

				// The reader is closed and set to null on success, so the finally block closes it
				// only when an exception left it open.
				dr.Close();
				dr = null;
			}
			finally
			{
				if(dr != null)
					dr.Close();
				myConn.Close();
			}
		 
			cmd = null;
			return ret;
		}
		
		public StringCollection GetUsers(int PageNo, int PageSize, string KeyWord)
		{
			if(null == myConn)
				throw new Exception("Database connection unavailable.");

			StringCollection coll = new StringCollection();
			string KeyPhrase = "";

			OleDbCommand cmd = new OleDbCommand();
			if(KeyWord != null && KeyWord != "")
			{
				// A keyword is trimmed and wrapped in % wildcards for a substring LIKE match; e.g.
				// ' bo ' becomes %bo%, and without a keyword every nick is returned in sorted
				// order.
				KeyPhrase = "%"+KeyWord.Trim()+"%";
			}
			string qstr = "SELECT " + FN_NICK + " FROM " + TABLENAME;

			if(KeyPhrase != "")
			{
				qstr = qstr + " WHERE (" + FN_NICK + " LIKE ?)";
				cmd.Parameters.Add(FN_NICK, OleDbType.VarWChar).Value = KeyPhrase;
			}

			qstr = qstr + " ORDER BY " + FN_NICK;

			cmd.CommandText = qstr;
			cmd.Connection = myConn;
			OleDbDataReader dr = null;

			try
			{
				myConn.Open();

				dr = cmd.ExecuteReader();

				while(dr.Read())
				{
					coll.Add(dr.GetString(0));
				}

				dr.Close();
				dr = null;
			}
			finally
			{
				if(dr != null)
					dr.Close();
				myConn.Close();
			}
			
			return coll;

		}

		public void UpdateUser(string nick, int ticket, int level)
		{
			if(null == myConn)
				throw new Exception("Database connection unavailable.");

			OleDbCommand cmd = new OleDbCommand();
			// Parameters are added as level, ticket, nick to match the order of the ? markers in
			// the statement.
			cmd.CommandText = "UPDATE " + TABLENAME + " SET " + FN_LEVEL + " = ?, " + FN_TICKET + " = ? WHERE (" + FN_NICK + " = ?)";
			cmd.Connection = myConn;
			cmd.Parameters.Add(FN_LEVEL, OleDbType.SmallInt).Value = level;
			cmd.Parameters.Add(FN_TICKET, OleDbType.Integer).Value = ticket;
			cmd.Parameters.Add(FN_NICK, OleDbType.VarWChar).Value = nick;
			myConn.Open();
			try
			{
				cmd.ExecuteNonQuery();
			}
			finally
			{
				myConn.Close();
			}
		}

		public void ResetPass(string nick, string pass)
		{
			OleDbCommand cmd = new OleDbCommand();
			cmd.CommandText = "UPDATE " + TABLENAME + " SET " + FN_PASS + " = ? WHERE (" + FN_NICK + " = ?)";
			cmd.Connection = myConn;
			if(MD5Hashed)
				cmd.Parameters.Add(FN_PASS, OleDbType.Binary).Value = MD5hash(pass);
			else
				cmd.Parameters.Add(FN_PASS, OleDbType.VarWChar).Value = pass;
			
			cmd.Parameters.Add(FN_NICK, OleDbType.VarWChar).Value = nick;
			myConn.Open();
			try
			{
				cmd.ExecuteNonQuery();
			}
			finally
			{
				myConn.Close();
			}
		}

		public void DeleteUser(string nick)
		{
			OleDbCommand cmd = new OleDbCommand();
			cmd.CommandText = "DELETE FROM " + TABLENAME + " WHERE ( " + FN_NICK + " = ?)";
			cmd.Connection = myConn;
			cmd.Parameters.Add(FN_NICK, OleDbType.VarWChar).Value = nick;
			myConn.Open();
			try
			{
				cmd.ExecuteNonQuery();
			}
			finally
			{
				myConn.Close();
			}
		}
		#endregion

		#region static methods

		/// <summary>
		/// Hashes pass and compares the 16 digest bytes with the stored bytes one by one, stopping
		/// at the first difference.
		/// </summary>
		private bool VerifyPass(string pass, byte[] opass)
		{
			byte[] plain = MD5hash(pass);
			bool correct = true;
			
			for(int i=0 ; i<16; i++)
			{
				if(plain[i] != opass[i])
				{
					correct = false;
					break;
				}
			}

			return correct;
		}

		public static byte[] MD5hash(string input)
		{
			// UnicodeEncoding hashes the UTF-16 little-endian bytes of the text, so stored digests
			// only match hashes computed with that same encoding.
			Encoding enc = new UnicodeEncoding();
			byte[] bytInput = enc.GetBytes(input); 
			MD5 md = new MD5CryptoServiceProvider();
			byte[] output = md.ComputeHash(bytInput); 
			return output;
		}

		#endregion
	}
}
