using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// Persistent singleton that installs the game database shipped as SQL text
	/// (StreamingAssets/zentabex.sql) into persistentDataPath/zentabex.db, whenever that file is
	/// missing or was built from other SQL text.
	/// </summary>
	public class PatchManager : MonoBehaviour
	{
		private static PatchManager _instance;

		/// <summary>
		/// Hash of the installed database: the SHA-1 of the SQL text it was built from, kept in its
		/// _database table under the key "hash".
		/// </summary>
		public string hashString;

		// Properties
		public static PatchManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<PatchManager>();
					DontDestroyOnLoad(_instance.gameObject);
				}

				return _instance;
			}
		}

		/// <summary>
		/// Reads the shipped SQL, compares its hash with the installed database's and rebuilds the
		/// database from the SQL when they differ. The SQL holds one statement per ';'.
		/// </summary>
		public IEnumerator InitCo()
		{
			string dbPath = Application.persistentDataPath + "/zentabex.db";
			string sql = File.ReadAllText(Application.streamingAssetsPath + "/zentabex.sql");
			string shippedHash = GetHash(sql);

			if (File.Exists(dbPath) && GetInstalledHash(dbPath) == shippedHash)
			{
				hashString = shippedHash;
				yield break;
			}

			File.Delete(dbPath);
			SQLiteDB sQLiteDB = new SQLiteDB();
			sQLiteDB.Open(dbPath);
			foreach (string statement in sql.Split(';'))
			{
				if (statement.Trim().Length == 0)
				{
					continue;
				}
				SQLiteQuery q = new SQLiteQuery(sQLiteDB, statement);
				q.Step();
				q.Release();
			}

			SQLiteQuery hashQuery = new SQLiteQuery(sQLiteDB, "insert or replace into _database (key, value) values (?, ?)");
			hashQuery.Bind("hash");
			hashQuery.Bind(shippedHash);
			hashQuery.Step();
			hashQuery.Release();
			sQLiteDB.Close();

			hashString = shippedHash;
		}

		/// <summary>
		/// The hash recorded in an installed database, or null when it has none.
		/// </summary>
		private string GetInstalledHash(string dbPath)
		{
			string installedHash = null;
			SQLiteDB sQLiteDB = new SQLiteDB();
			sQLiteDB.Open(dbPath);
			SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from _database where key=?");
			q.Bind("hash");
			while (q.Step())
			{
				installedHash = q.GetString("value");
			}
			q.Release();
			sQLiteDB.Close();
			return installedHash;
		}

		private static string GetHash(string text)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
				return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
			}
		}
	}
}
