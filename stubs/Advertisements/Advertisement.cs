// Stand-in for Unity Ads (UnityEngine.Advertisements): every placement is ready, and Show finishes the ad a frame later.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported
		{
			get { return true; }
		}

		public static bool isShowing { get; private set; }

		public static void Initialize(string gameId, bool testMode)
		{
		}

		public static bool IsReady()
		{
			return true;
		}

		public static bool IsReady(string placementId)
		{
			return true;
		}

		/// <summary>
		/// Shows the ad until the next frame, then calls back with ShowResult.Finished.
		/// </summary>
		public static void Show(string placementId, ShowOptions showOptions)
		{
			isShowing = true;
			Engine.Post(() =>
			{
				isShowing = false;
				showOptions?.resultCallback?.Invoke(ShowResult.Finished);
			});
		}
	}
}
