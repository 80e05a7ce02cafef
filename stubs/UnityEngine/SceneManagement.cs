// Stand-in for UnityEngine.SceneManagement: scenes are built by the host's builders registered with UnityEngine.Engine.
namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// LoadScene is deferred to the end of the frame, as in Unity.
	/// </summary>
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
	}
}
