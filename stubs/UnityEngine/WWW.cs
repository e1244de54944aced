// Stand-in for Unity's WWW (UnityEngine): a real HTTP GET
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		/// <summary>
		/// Gives up after ten seconds; Unity's WWW has no timeout.
		/// </summary>
		static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds( 10 ) };
		readonly Task<string> Request;

		public WWW( string url ) { Request = Fetch( url ); }

		static async Task<string> Fetch( string url )
		{
			using ( HttpResponseMessage response = await Client.GetAsync( url ).ConfigureAwait( false ) )
			{
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync().ConfigureAwait( false );
			}
		}

		public bool isDone { get { return Request.IsCompleted; } }

		// Null on success, else the failure
		public string error
		{
			get
			{
				if ( !Request.IsCompleted )
				{
					return null;
				}
				return Request.IsCompletedSuccessfully ? null : Request.Exception.GetBaseException().Message;
			}
		}

		public string text { get { return Request.IsCompletedSuccessfully ? Request.Result : ""; } }

		// Encodes as a form value: spaces become '+'
		public static string EscapeURL( string s ) { return Uri.EscapeDataString( s ).Replace( "%20", "+" ); }
	}
}
