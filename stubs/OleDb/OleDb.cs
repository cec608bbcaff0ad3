// Stand-in for System.Data.OleDb, which Mono does not implement (every call throws NotImplementedException).
// It holds only the classes and members that the forum's DAOs, Forum_StatsDAO, MGLogger and the DBWizard call, and
// hands them on to MySqlConnector against MariaDB, which stands in for SQL Server on this platform.
// Its source is compiled into each assembly that uses OleDb (the local type wins over Mono's, warning CS0436).
// It takes the connection strings as the code writes them (a provider= key is dropped) and changes only what
// SQL Server and MariaDB do differently for the SQL this code sends: "SELECT top N ...", "exec proc ?, ?",
// a UNION ordered by a table-qualified column (MariaDB wants the bare name) and count(*) given back by
// ExecuteScalar as Int32. OLE DB holds a connection from Open() to Close(); the DAOs keep theirs open until
// the page that made them unloads, so here Open() checks the server and each command takes a pooled connection
// only while it runs.
using System.Collections;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.OleDb
{
	public delegate void OleDbRowUpdatedEventHandler(object sender, OleDbRowUpdatedEventArgs e);

	public class OleDbConnection
	{
		internal readonly MySqlConnection Inner;

		public OleDbConnection(string connectionString)
		{
			Inner = new MySqlConnection(Regex.Replace(connectionString ?? "", @"(^|;)\s*provider\s*=[^;]*", "", RegexOptions.IgnoreCase));
		}

		public void Open()
		{
			Inner.Open();
			Inner.Close();
		}

		public void Close()
		{
			Inner.Close();
		}
	}

	public class OleDbParameter
	{
		public OleDbParameter(string name, object value)
		{
			ParameterName = name;
			Value = value;
		}

		public string ParameterName { get; set; }
		public object Value { get; set; }
	}

	public class OleDbParameterCollection
	{
		internal readonly ArrayList Items = new ArrayList();

		public OleDbParameter Add(OleDbParameter parameter)
		{
			Items.Add(parameter);
			return parameter;
		}

		public OleDbParameter Add(string name, object value)
		{
			return Add(new OleDbParameter(name, value));
		}
	}

	public class OleDbCommand
	{
		private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

		public OleDbCommand()
		{
		}

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			Connection = connection;
		}

		public string CommandText { get; set; }
		public OleDbConnection Connection { get; set; }
		public OleDbParameterCollection Parameters { get { return parameters; } }

		// SQL Server's "SELECT top N ...", "exec proc args" and "UNION ... ORDER BY table.column" in MariaDB's
		// words; "?" binds in order.
		internal MySqlCommand ToMySql()
		{
			string sql = Regex.Replace(CommandText, @"^\s*select\s+top\s+(\d+)\s+(.*?)\s*$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			sql = Regex.Replace(sql, @"^\s*exec\s+(\w+)\s*(.*?)\s*$", "CALL $1($2)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			sql = Regex.Replace(sql, @"(\bUNION\b.*\bORDER\s+BY\s+)\w+\.(\w+)\s*$", "$1$2", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			MySqlCommand command = new MySqlCommand(sql, Connection.Inner);
			foreach (OleDbParameter p in parameters.Items)
				command.Parameters.Add(new MySqlParameter { Value = p.Value ?? DBNull.Value });
			return command;
		}

		private T Run<T>(Func<MySqlCommand, T> execute)
		{
			// Unlike System.Data.OleDb, which throws when the connection is closed, this opens a
			// pooled connection for the one call and closes it afterwards.
			bool opened = Connection.Inner.State != ConnectionState.Open;
			if (opened)
				Connection.Inner.Open();
			try
			{
				return execute(ToMySql());
			}
			finally
			{
				if (opened)
					Connection.Inner.Close();
			}
		}

		public int ExecuteNonQuery()
		{
			return Run(c => c.ExecuteNonQuery());
		}

		public object ExecuteScalar()
		{
			object result = Run(c => c.ExecuteScalar());
			if (result is long && Regex.IsMatch(CommandText, @"^\s*select\s+count\s*\(", RegexOptions.IgnoreCase))
				return Convert.ToInt32(result);
			return result;
		}

		public OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			// A closed connection is opened here and closed with the reader through
			// CloseConnection; System.Data.OleDb throws instead.
			if (Connection.Inner.State != ConnectionState.Open)
			{
				Connection.Inner.Open();
				behavior |= CommandBehavior.CloseConnection;
			}
			return new OleDbDataReader(ToMySql().ExecuteReader(behavior));
		}
	}

	public class OleDbDataReader
	{
		private readonly MySqlDataReader inner;

		internal OleDbDataReader(MySqlDataReader inner)
		{
			this.inner = inner;
		}

		public object this[string name] { get { return inner[name]; } }

		public bool Read()
		{
			return inner.Read();
		}

		public void Close()
		{
			inner.Close();
		}
	}

	public class OleDbRowUpdatedEventArgs : EventArgs
	{
		internal OleDbRowUpdatedEventArgs(DataRow row, StatementType statementType)
		{
			Row = row;
			StatementType = statementType;
		}

		public DataRow Row { get; private set; }
		public StatementType StatementType { get; private set; }
	}

	public class OleDbDataAdapter
	{
		internal readonly MySqlDataAdapter Inner;

		public OleDbDataAdapter(OleDbCommand selectCommand)
		{
			Inner = new MySqlDataAdapter(selectCommand.ToMySql());
			Inner.RowUpdated += (sender, e) =>
			{
				if (RowUpdated != null)
					RowUpdated(this, new OleDbRowUpdatedEventArgs(e.Row, e.StatementType));
			};
		}

		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
			: this(new OleDbCommand(selectCommandText, selectConnection))
		{
		}

		public event OleDbRowUpdatedEventHandler RowUpdated;

		public int Fill(DataSet dataSet, string srcTable)
		{
			return Inner.Fill(dataSet, srcTable);
		}

		public int Update(DataSet dataSet, string srcTable)
		{
			return Inner.Update(dataSet, srcTable);
		}
	}

	public class OleDbCommandBuilder
	{
		private readonly MySqlCommandBuilder inner;

		public OleDbCommandBuilder(OleDbDataAdapter adapter)
		{
			inner = new MySqlCommandBuilder(adapter.Inner);
		}
	}
}
