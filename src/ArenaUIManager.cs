/*
 * Activates the scene transition in Awake, then closes it from Start through Init, so the
 * transition object is active before it closes.
 */
using UnityEngine;

namespace EllaLor
{
    public class ArenaUIManager : MonoBehaviour
    {
        [Header("Scene Transition")]
        public SceneTransition sceneTransition;      // 씬 트랜지션

        private void Awake()
        {
            sceneTransition.gameObject.SetActive(true);
        }

        private void Start()
        {
            Init();
        }

        public void Init()
        {
            sceneTransition.CloseSceneTransition();
        }
    }
}
