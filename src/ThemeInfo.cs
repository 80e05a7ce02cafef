/*
 * Plain serializable record, so Unity can save its public fields; the constructor fills each field
 * from the argument of the same name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    /// <summary>
    /// Look of a stage theme: its blocks per terrain code, colours and sun.
    /// </summary>
    [System.Serializable]
    public class ThemeInfo
    {
        public string themeName;
        public List<BlockInfo> block;
        public Color themeColor;
        public Color lightColor;
        public Color skyColor;
        public float intensity;
        public float lacunarity;
        public Quaternion sunRotation;

        public ThemeInfo(string themeName, List<BlockInfo> block, Color themeColor, Color lightColor, Color skyColor, float intensity, float lacunarity, Quaternion sunRotation)
        {
            this.themeName = themeName;
            // The list is stored by reference, not copied, so later changes to the caller's list
            // show up in this theme.
            this.block = block;
            this.themeColor = themeColor;
            this.lightColor = lightColor;
            this.skyColor = skyColor;
            this.intensity = intensity;
            this.lacunarity = lacunarity;
            this.sunRotation = sunRotation;
        }
    }
}
