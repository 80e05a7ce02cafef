/*
 * Loads translations from a SQLite table into a key, language and variant map and serves lookups
 * that pick a random variant. Init reads the saved language from PlayerPrefs and fills the map;
 * GetTranslate returns the key itself when the key or language is absent. The saved language also
 * picks the TextMeshPro font, and AdjustLanguageType asks every LanguageComponent to refresh its
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace EllaLor
{
	[Serializable]
	public class Translate
	{
		public string key;
		/// <summary>
		/// Keyed by language name ("english", "korean", "japanese"), each holding one or more
		/// alternative phrasings.
		/// </summary>
		public Dictionary<string, List<string>> translation = new Dictionary<string, List<string>>();

		public Translate(string key, Dictionary<string, List<string>> translation)
		{
			this.key = key;
			this.translation = translation;
		}
	}
	
	public class LanguageManager : MonoBehaviour
	{
		private static LanguageManager _instance;
		
		private LanguageType currentLanguageType;
		
		// Fonts
        public TMP_FontAsset tmp_defaultFont;
        public TMP_FontAsset tmp_krFont;
        public TMP_FontAsset tmp_jpFont;
		
		public List<Translate> translateList = new List<Translate>();
		public Dictionary<string, Dictionary<string, List<string>>> translateDictionary = new Dictionary<string, Dictionary<string, List<string>>>();

		private string languageTypePrefKey = "language";
		public float koreanSizeRatio = .75f;
		public float japanaseSizeRatio = .75f;
		
		// Properties
		public static LanguageManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<LanguageManager>();
					DontDestroyOnLoad(_instance.gameObject);
				}
				
				return _instance;
			}
		}
		
		
		private void Awake()
		{
			if (_instance == null) //singleton instance is nonexistent..
			{
				DontDestroyOnLoad(gameObject);
				_instance = this;
			}
			else if (_instance != this) //a singleton instance already exists..
			{
				Destroy(gameObject);
			}
		}
		
		/// <summary>
		/// Both collections are cleared first, so a second call rebuilds from the database instead
		/// of appending.
		/// </summary>
		public void Init()
		{
			Debug.Log("LanguageManager.Init()");
			translateList.Clear();
			translateDictionary.Clear();
			currentLanguageType = GetLanguageTypeFromPref();
			
			// Set Language
			translateList = new List<Translate>();
			
			// read from sqlite
			SQLiteDB db = new SQLiteDB();
			string url = (Application.persistentDataPath + "/zentabex.db");
			db.Open(url);
			
			SQLiteQuery query = new SQLiteQuery(db, "select * from translate");
			while (query.Step())
			{
				var key = query.GetString("key");
				var dict = new Dictionary<string, List<string>>();
				// A cell such as "Hi|Hello" becomes two variants; a cell with no pipe becomes a
				// one-item list.
				dict.Add("english", query.GetString("english").Split('|').ToList());
				dict.Add("korean",query.GetString("korean").Split('|').ToList());
				dict.Add("japanese",query.GetString("japanese").Split('|').ToList());
				var value = new Translate(key, dict);
				
				translateList.Add(value);
			}
			
			for (int i = 0; i < translateList.Count; i++)
			{
				// Dictionary.Add throws if the table holds the same key twice.
				translateDictionary.Add(translateList[i].key, translateList[i].translation);
			}
		}
		
		public LanguageType GetLanguageTypeFromPref()
		{
			var languageTypeString = PlayerPrefs.GetString(languageTypePrefKey, "english");
			// Enum.Parse throws when the stored string names no LanguageType member; "english" is
			// used only when the key is missing.
			return (LanguageType) Enum.Parse(typeof(LanguageType), languageTypeString);
		}

		public void SetLanguageTypeToPref(LanguageType languageType)
		{
			currentLanguageType = languageType;
			PlayerPrefs.SetString(languageTypePrefKey, currentLanguageType.ToString());
			PlayerPrefs.Save();
		}
		
		public string GetTranslate(string key, LanguageType languageType)
		{
			if (translateDictionary.ContainsKey(key))
			{
				// Looks up by the enum member's name, so the names must match the dictionary keys
				// written in Init.
				if (translateDictionary[key].ContainsKey(languageType.ToString()))
				{
					var values = translateDictionary[key][languageType.ToString()];
					// Random.Range with int arguments excludes the upper bound, giving an index
					// from 0 to Count - 1.
					return values[UnityEngine.Random.Range(0, values.Count)];
				}
				else
				{
					Debug.Log($"{key} is in translateDictionary but {languageType.ToString()} is isn't in translateDictionary");
					return key;
				}
			}
			else
			{
				// Shadow Key
				return key;
			}
		}

		/// <summary>
		/// Reads the preference on every call rather than currentLanguageType; unmatched types get
		/// the default font.
		/// </summary>
		public TMP_FontAsset GetFont()
		{
			if (GetLanguageTypeFromPref() == LanguageType.english)
			{
				return tmp_defaultFont;
			}
			else if (GetLanguageTypeFromPref() == LanguageType.korean)
			{
				return tmp_krFont;
			}
			else if (GetLanguageTypeFromPref() == LanguageType.japanese)
			{
				return tmp_jpFont;
			}
			
			return tmp_defaultFont;
		}
		
		public TMP_FontAsset GetFont(LanguageType languageType)
		{
			if (languageType == LanguageType.english)
			{
				return tmp_defaultFont;
			}
			else if (languageType == LanguageType.korean)
			{
				return tmp_krFont;
			}
			else if (languageType == LanguageType.japanese)
			{
				return tmp_jpFont;
			}
			
			return tmp_defaultFont;
		}
		
		public string GetTranslate(string key)
		{
			return GetTranslate(key, currentLanguageType);
		}

		public void AdjustLanguageType()
		{
			// FindObjectsOfTypeAll also returns inactive objects, so hidden UI text is refreshed
			// too.
			LanguageComponent[] languageComponents = Resources.FindObjectsOfTypeAll(typeof(LanguageComponent)) as LanguageComponent[];

			foreach (var languageComponent in languageComponents)
			{
				languageComponent.UpdateText();
			}
		}
	}
}
