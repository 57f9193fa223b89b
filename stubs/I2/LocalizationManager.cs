// Stand-in for I2 Localization's LocalizationManager (I2.Loc): terms read from the game's Resources/I2Languages data file.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc {
	public static class LocalizationManager {
		private class Language {
			public string name;
			public string code;
		}

		private class Source {
			public List<Language> languages;
			public Dictionary<string, Dictionary<string, string>> terms;
		}

		private static Source source;

		public static event Action OnLocalizeEvent;

		private static Source data {
			get {
				if (source == null) {
					source = JsonConvert.DeserializeObject<Source>(Resources.Load<TextAsset>("I2Languages").text);
				}
				return source;
			}
		}

		public static string CurrentLanguage {
			get { return PlayerPrefs.GetString("I2 Language", data.languages[0].name); }
			set {
				PlayerPrefs.SetString("I2 Language", value);
				if (OnLocalizeEvent != null) {
					OnLocalizeEvent();
				}
			}
		}

		public static string CurrentLanguageCode {
			get { return data.languages.Find(language => language.name == CurrentLanguage).code; }
		}

		public static List<string> GetAllLanguages() {
			return data.languages.ConvertAll(language => language.name);
		}

		public static string GetTranslation(string Term) {
			Dictionary<string, string> terms;
			string translation;
			if (data.terms.TryGetValue(CurrentLanguage, out terms) && terms.TryGetValue(Term, out translation)) {
				return translation;
			}
			data.terms[data.languages[0].name].TryGetValue(Term, out translation);
			return translation;
		}
	}
}
