/*
 * Makes a light flicker by setting a random range between minRange and maxRange every stepTime
 * seconds, from Start until its GameObject is deactivated or destroyed.
 */
using UnityEngine;

namespace EllaLor
{
    public class ShiveringLight : MonoBehaviour
    {
        public float minRange;
        public float maxRange;
        public Light light;
        public float stepTime = 0.1f;
        private void Start()
        {
            StartCoroutine("Shivering");
        }
        System.Collections.IEnumerator Shivering()
        {
            while (true)
            {
                yield return new WaitForSeconds(stepTime);

                light.range = Random.Range(minRange, maxRange);
            }
        }
    }
}
