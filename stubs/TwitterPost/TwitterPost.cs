// Stand-in for the platform's Twitter share sheet plug-in (TwitterPost): a share completes at once
using UnityEngine;

public static class TwitterPost
{
	public enum TwitterReturn { None, Successful, Cancelled }

	static TwitterReturn Result = TwitterReturn.None;

	static TwitterPost() { EngineHost.OnReset += () => Result = TwitterReturn.None; }

	public static void ShareOnTwitter( string message )
	{
		Debug.Log( "Twitter: shared \"" + message + "\"" );
		Result = TwitterReturn.Successful;
	}

	// Reports the last share's result once, then None until the next share
	public static TwitterReturn DidShare()
	{
		TwitterReturn result = Result;
		Result = TwitterReturn.None;
		return result;
	}
}
