// Stand-in for the SmartLocalization plug-in (SmartLocalization.LanguageManager): reads the game's Language.<code>.resx files
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;
		public string englishName;

		public SmartCultureInfo( string code )
		{
			languageCode = code;
			englishName = new CultureInfo( code ).EnglishName;
		}
	}

	public class LanguageManager : MonoBehaviour
	{
		static LanguageManager TheInstance;
		Dictionary<string, string> Texts = new Dictionary<string, string>();

		// Made on first use and kept across scenes, with English loaded
		public static LanguageManager Instance
		{
			get
			{
				if ( !TheInstance )
				{
					GameObject go = new GameObject( "LanguageManager" );
					DontDestroyOnLoad( go );
					TheInstance = go.AddComponent<LanguageManager>();
					TheInstance.ChangeLanguage( new SmartCultureInfo( "en" ) );
				}
				return TheInstance;
			}
		}

		static string FileFor( string code ) { return Path.Combine( AppContext.BaseDirectory, "Language." + code + ".resx" ); }

		// The device's language when the game has a file for it, else null
		public SmartCultureInfo GetDeviceCultureIfSupported()
		{
			string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			return File.Exists( FileFor( code ) ) ? new SmartCultureInfo( code ) : null;
		}

		public void ChangeLanguage( SmartCultureInfo culture )
		{
			Texts.Clear();
			foreach ( XElement data in XDocument.Load( FileFor( culture.languageCode ) ).Root.Elements( "data" ) )
			{
				Texts[(string)data.Attribute( "name" )] = (string)data.Element( "value" );
			}
		}

		public string GetTextValue( string key )
		{
			string text;
			return Texts.TryGetValue( key, out text ) ? text : null;
		}
	}
}
