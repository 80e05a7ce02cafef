using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EllaLor.Tests
{
	public class SqliteTests
	{
		/// <summary>
		/// Binds in call order, NULLs as null/0, and a nested query per row on one connection, the way
		/// RepositoryManager reads items and their options; Close leaves the file free to delete.
		/// </summary>
		[Fact]
		public void QueryWithBindsNullsAndNestedQuery()
		{
			string path = Path.Combine(Path.GetTempPath(), "ellalor-sqlite-" + System.Guid.NewGuid() + ".db");
			SQLiteDB db = new SQLiteDB();
			db.Open(path);
			Run(db, "create table item (itemId text, odr integer, weight real, materialSetId text)");
			Run(db, "create table item_option (itemId text, optionId text, optionLevel integer)");
			Run(db, "insert into item values (?, ?, ?, ?)", "sword", 1, 2.5, "ms_1");
			Run(db, "insert into item values (?, ?, ?, ?)", "shield", 2, null, null);
			Run(db, "insert into item values (?, ?, ?, ?)", "bow", 9, 1.0, null);
			Run(db, "insert into item_option values (?, ?, ?)", "sword", "opt_a", 3);
			Run(db, "insert into item_option values (?, ?, ?)", "sword", "opt_b", "4");

			List<string> rows = new List<string>();
			SQLiteQuery q = new SQLiteQuery(db, "select * from item where odr between ? and ? order by odr");
			q.Bind(1);
			q.Bind(5);
			while (q.Step())
			{
				string itemId = q.GetString("itemId");
				SQLiteQuery q2 = new SQLiteQuery(db, "select * from item_option where itemId=? order by optionId");
				q2.Bind(itemId);
				List<string> options = new List<string>();
				while (q2.Step())
				{
					options.Add(q2.GetString("optionId") + ":" + q2.GetInteger("optionLevel"));
				}
				q2.Release();
				rows.Add(itemId + "|" + q.GetFloat("weight").ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + (q.GetString("materialSetId") ?? "null") + "|" + q.GetInteger("materialSetId") + "|" + string.Join(",", options));
			}
			Assert.Equal(new[] { "sword|2.5|ms_1|0|opt_a:3,opt_b:4", "shield|0|null|0|" }, rows);

			SQLiteQuery count = new SQLiteQuery(db, "select count(*) as 'count' from item_option where itemId = ?");
			count.Bind("sword");
			count.Step();
			Assert.Equal(2, count.GetInteger("count"));
			Assert.Equal("2", count.GetString("count"));
			db.Close();

			File.Delete(path);
			Assert.False(File.Exists(path));
		}

		private static void Run(SQLiteDB db, string sql, params object[] values)
		{
			SQLiteQuery q = new SQLiteQuery(db, sql);
			foreach (object v in values)
			{
				if (v is int i)
				{
					q.Bind(i);
				}
				else if (v is double d)
				{
					q.Bind(d);
				}
				else
				{
					q.Bind((string)v);
				}
			}
			Assert.False(q.Step());
		}
	}
}
