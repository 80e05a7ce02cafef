// Stand-in for UnityEngine.SceneManagement: scenes are built by the host's builders registered with UnityEngine.Engine.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	/// <summary>
	/// LoadScene is deferred to the end of the frame, as in Unity.
	/// </summary>
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }

		public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveScene }; }
	}
}
