/*
 * Switches the game to the scene named "main" when LoadMainScene is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EllaLor
{
  public class MainSceneLoader : MonoBehaviour
  {
    public void LoadMainScene ()
    {
      // Load Main Scene
      string next_scene_name = "main";
      SceneManager.LoadScene(next_scene_name);
    }
  }
}
