using UnityEngine;

namespace EllaLor
{
    /// <summary>
    /// A colour of the color table with its id.
    /// </summary>
    [System.Serializable]
    public class ColorSet
    {
        public string colorId;
        public Color color;

        public ColorSet(string colorId, Color color)
        {
            this.colorId = colorId;
            this.color = color;
        }
    }
}
