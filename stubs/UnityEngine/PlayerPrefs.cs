// Stand-in for Unity's PlayerPrefs and SystemInfo (UnityEngine): typed values saved to a JSON file
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> Values = new Dictionary<string, JsonElement>();
		static string FilePath = System.IO.Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "DreamMachine", "PlayerPrefs.json" );
		static bool Loaded;

		static PlayerPrefs() { EngineHost.OnReset += () => { Values.Clear(); Loaded = false; }; }

		// Where Save writes and the next read loads from: EngineHost.PlayerPrefsPath
		internal static string Path
		{
			get { return FilePath; }
			set { FilePath = value; Values.Clear(); Loaded = false; }
		}

		static Dictionary<string, JsonElement> Prefs
		{
			get
			{
				if ( !Loaded )
				{
					Loaded = true;
					if ( File.Exists( FilePath ) )
					{
						Values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>( File.ReadAllText( FilePath ) );
					}
				}
				return Values;
			}
		}

		static void Set( string key, object value ) { Prefs[key] = JsonSerializer.SerializeToElement( value ); }

		public static void SetInt( string key, int value ) { Set( key, value ); }
		public static void SetFloat( string key, float value ) { Set( key, value ); }
		public static void SetString( string key, string value ) { Set( key, value ); }

		public static int GetInt( string key, int defaultValue = 0 )
		{
			JsonElement value;
			return Prefs.TryGetValue( key, out value ) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32( out int i ) ? i : defaultValue;
		}

		public static float GetFloat( string key, float defaultValue = 0f )
		{
			JsonElement value;
			return Prefs.TryGetValue( key, out value ) && value.ValueKind == JsonValueKind.Number ? value.GetSingle() : defaultValue;
		}

		public static string GetString( string key, string defaultValue = "" )
		{
			JsonElement value;
			return Prefs.TryGetValue( key, out value ) && value.ValueKind == JsonValueKind.String ? value.GetString() : defaultValue;
		}

		public static void Save()
		{
			Directory.CreateDirectory( System.IO.Path.GetDirectoryName( System.IO.Path.GetFullPath( FilePath ) ) );
			File.WriteAllText( FilePath, JsonSerializer.Serialize( Prefs ) );
		}
	}

	public static class SystemInfo
	{
		// Stable for the machine
		public static string deviceUniqueIdentifier
		{
			// The identifier is a hash of the machine name alone, so two machines with the same
			// name get the same value, where Unity's deviceUniqueIdentifier is meant to differ for
			// every device.
			get { return Convert.ToHexString( SHA1.HashData( Encoding.UTF8.GetBytes( Environment.MachineName ) ) ).ToLowerInvariant(); }
		}
	}
}
