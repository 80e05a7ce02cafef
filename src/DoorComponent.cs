/*
 * Drives a door's Animator by triggers: close_instant for the starting state, open and close for
 * animated transitions.
 */
using UnityEngine;

namespace EllaLor
{
    public class DoorComponent : MonoBehaviour
    {
        public Animator animator;

        public void InitDoor()
        {
            animator.SetTrigger("close_instant");
        }

        public void OpenDoor()
        {
            animator.SetTrigger("open");
        }

        public void CloseDoor()
        {
            animator.SetTrigger("close");
        }

    }
}
