/*
 * Gives a coroutine that yields once per frame until the given delay has passed in real time,
 * unaffected by Time.timeScale.
 */
using System.Collections;
using UnityEngine;


public static class CoroutineUtilities
{
    public static IEnumerator WaitForRealTime(float delay)
    {
        while (true)
        {
            float pauseEndTime = Time.realtimeSinceStartup + delay;
            while (Time.realtimeSinceStartup < pauseEndTime)
            {
                yield return 0;
            }
            break;
        }
    }
}    
