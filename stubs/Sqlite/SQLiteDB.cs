// Replacement for the SQLiteDB/SQLiteQuery plugin: hands on to Microsoft.Data.Sqlite (global namespace, as the callers use it).
using System.Collections.Generic;
using System.Text;
using Microsoft.Data.Sqlite;

/// <summary>
/// One connection to a database file. Close finishes the queries left unreleased and really closes the file
/// (no pooling), so it can be replaced afterwards.
/// </summary>
public class SQLiteDB
{
	internal SqliteConnection connection;
	internal readonly List<SQLiteQuery> queries = new List<SQLiteQuery>();

	public void Open(string absolutePath)
	{
		connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = absolutePath, Pooling = false }.ToString());
		connection.Open();
	}

	public void Close()
	{
		foreach (SQLiteQuery query in queries.ToArray())
		{
			query.Release();
		}
		connection.Dispose();
		connection = null;
	}
}

/// <summary>
/// One statement. Binds fill the anonymous '?' placeholders in call order; Step runs it (a SELECT steps row by
/// row, other statements execute and give false); reads are by column name, NULL giving null or 0.
/// </summary>
public class SQLiteQuery
{
	private readonly SQLiteDB db;
	private readonly SqliteCommand command;
	private SqliteDataReader reader;

	public SQLiteQuery(SQLiteDB db, string sql)
	{
		this.db = db;
		command = db.connection.CreateCommand();
		command.CommandText = NameParameters(sql);
		db.queries.Add(this);
	}

	public void Bind(string value)
	{
		Add(value);
	}

	public void Bind(int value)
	{
		Add(value);
	}

	public void Bind(double value)
	{
		Add(value);
	}

	public bool Step()
	{
		if (reader == null)
		{
			reader = command.ExecuteReader();
		}
		return reader.Read();
	}

	public string GetString(string column)
	{
		int i = reader.GetOrdinal(column);
		return reader.IsDBNull(i) ? null : reader.GetString(i);
	}

	public int GetInteger(string column)
	{
		int i = reader.GetOrdinal(column);
		return reader.IsDBNull(i) ? 0 : reader.GetInt32(i);
	}

	public float GetFloat(string column)
	{
		int i = reader.GetOrdinal(column);
		return reader.IsDBNull(i) ? 0f : (float)reader.GetDouble(i);
	}

	public void Release()
	{
		reader?.Dispose();
		command.Dispose();
		db.queries.Remove(this);
	}

	private void Add(object value)
	{
		command.Parameters.AddWithValue("@p" + (command.Parameters.Count + 1), value ?? System.DBNull.Value);
	}

	/// <summary>
	/// Microsoft.Data.Sqlite can't bind a bare '?', so each one outside quotes becomes @p1, @p2... in order.
	/// </summary>
	private static string NameParameters(string sql)
	{
		StringBuilder named = new StringBuilder(sql.Length + 16);
		char quote = '\0';
		int count = 0;
		foreach (char c in sql)
		{
			if (quote != '\0')
			{
				if (c == quote)
				{
					quote = '\0';
				}
				named.Append(c);
			}
			else if (c == '\'' || c == '"')
			{
				quote = c;
				named.Append(c);
			}
			else if (c == '?')
			{
				named.Append("@p").Append(++count);
			}
			else
			{
				named.Append(c);
			}
		}
		return named.ToString();
	}
}
