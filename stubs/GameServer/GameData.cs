// Stand-in for the game's API server: the game data it prices calls from, loaded from the shipped SQL text into an in-memory SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace EllaLor.Server
{
	/// <summary>
	/// The game database (zentabex.sql) in memory. Without a path there is no data and every
	/// lookup finds nothing.
	/// </summary>
	public class GameData : IDisposable
	{
		private readonly SqliteConnection db;

		public GameData(string sqlPath)
		{
			if (sqlPath == null)
			{
				return;
			}
			db = new SqliteConnection("Data Source=:memory:");
			db.Open();
			using (SqliteCommand command = db.CreateCommand())
			{
				// Microsoft.Data.Sqlite runs a multi-statement text one statement after another.
				command.CommandText = File.ReadAllText(sqlPath);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs a query whose values are bound as @p0, @p1… and returns its rows keyed by column name.
		/// </summary>
		public List<JObject> Rows(string sql, params object[] args)
		{
			List<JObject> rows = new List<JObject>();
			if (db == null)
			{
				return rows;
			}
			using (SqliteCommand command = db.CreateCommand())
			{
				command.CommandText = sql;
				for (int i = 0; i < args.Length; i++)
				{
					command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
				}
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						JObject row = new JObject();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							row[reader.GetName(i)] = reader.IsDBNull(i) ? JValue.CreateNull() : new JValue(reader.GetValue(i));
						}
						rows.Add(row);
					}
				}
			}
			return rows;
		}

		/// <summary>
		/// The first row of the query, or null.
		/// </summary>
		public JObject Row(string sql, params object[] args)
		{
			List<JObject> rows = Rows(sql, args);
			return rows.Count > 0 ? rows[0] : null;
		}

		public void Dispose()
		{
			db?.Dispose();
		}
	}
}
