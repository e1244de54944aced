// Stand-in for the Facebook SDK for Unity (Facebook.Unity): one local account that the host gives, no network
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate( bool isUnityShown );
	public delegate void FacebookDelegate<T>( T result ) where T : IResult;

	public enum HttpMethod { GET }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	class Result : ILoginResult, IGraphResult, IShareResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
		public bool Cancelled { get; set; }
		public string PostId { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB
	{
		static Dictionary<string, string> Account;

		static FB() { EngineHost.OnReset += () => { Account = null; IsInitialized = false; LogOut(); }; }

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		// The account that logging in signs in to (host side); none means a login ends cancelled
		public static void SetLocalAccount( string id, string name, string email )
		{
			Account = new Dictionary<string, string> { { "id", id }, { "name", name }, { "email", email } };
		}

		public static void Init( InitDelegate onInitComplete, HideUnityDelegate onHideUnity )
		{
			IsInitialized = true;
			onInitComplete();
		}

		/// <summary>
		/// This does nothing here; the SDK logs an app activation event.
		/// </summary>
		public static void ActivateApp() { }

		public static void LogOut() { AccessToken.CurrentAccessToken = null; }

		public static void LogInWithReadPermissions( IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback )
		{
			if ( Account != null )
			{
				AccessToken.CurrentAccessToken = new AccessToken { UserId = Account["id"] };
			}
			callback( new Result { Cancelled = Account == null } );
		}

		// Answers the field that the query names from the signed-in account
		public static void API( string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData )
		{
			int at = query.IndexOf( "fields=" );
			string field = at < 0 ? "id" : query.Substring( at + 7 );
			Result result = new Result();
			if ( !IsLoggedIn || !Account.ContainsKey( field ) )
			{
				result.Error = "Graph request failed: " + query;
			}
			else
			{
				result.ResultDictionary[field] = Account[field];
			}
			callback( result );
		}

		/// <summary>
		/// This reports success at once with no post id and shares nothing, unlike the SDK, which
		/// goes through Facebook's share dialog.
		/// </summary>
		public static void ShareLink( Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback )
		{
			callback( new Result() );
		}
	}
}
