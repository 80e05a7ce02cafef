/*
 * Computes and logs five frequency values for one fixed level when the scene starts.
 */
using UnityEngine;
 using TMPro;
using DG.Tweening;
using UnityEngine.UI;
using EllaLor;

public class TestScript : MonoBehaviour
{
    void Start ()
    {
      int level = 12 + 1;
      
     
      // For level 13 this gives 12 * 5 / 29 ≈ 2.069. Stone, copper and iron then clamp to an
      // exponent of 0 and get 200. Obsidian gets 200 / 2^0.931, which is 104 after truncation, and
      // diamond gets 200 / 2^1.931, which is 52. The clamp keeps every value between 200 and 12.
      float frequencyOffset = ((float)level - 1.0f) * (5f / 29f);
      Debug.Log("frequencyOffset : " + frequencyOffset);
      int stoneFrequency = (int)(200f * (1f / Mathf.Pow(2f, Mathf.Clamp(0f  - frequencyOffset, 0f, 4f))));
      int copperFrequency = (int)(200f * (1f / Mathf.Pow(2f, Mathf.Clamp(1f  - frequencyOffset, 0f, 4f))));
      int ironFrequency = (int)(200f * (1f / Mathf.Pow(2f, Mathf.Clamp(2f  - frequencyOffset, 0f, 4f))));
      int obsidianFrequency = (int)(200f * (1f / Mathf.Pow(2f, Mathf.Clamp(3f  - frequencyOffset, 0f, 4f))));
      int diamondFrequency = (int)(200f * (1f / Mathf.Pow(2f, Mathf.Clamp(4f  - frequencyOffset, 0f, 4f))));
      Debug.Log("stoneFrequency : " + stoneFrequency);
      Debug.Log("copperFrequency : " + copperFrequency);
      Debug.Log("ironFrequency : " + ironFrequency);
      Debug.Log("obsidianfrequency : " + obsidianFrequency);
      Debug.Log("diamondFrequency : " + diamondFrequency);

    }
    void Update ()
    {
    
    }
}
