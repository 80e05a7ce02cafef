/*
 * Recolors a unit's cloth texture by replacing marker colors with real ones. Pure red becomes the
 * cloth color, pure blue a darker shade of it, and magenta the camp's color from
 * RepositoryManager. SetClothColor first swaps in a fresh copy of the main texture from
 * CopyTexture2D, then runs SetTextureColorChange once per marker.
 */
using UnityEngine;

namespace EllaLor
{
    public class HumanUnitCloth : MonoBehaviour
    {
        public Renderer clothRenderer;

        public void SetClothColor(Color clothColor, Camp camp)
        {
            // cloth
            Texture2D copiedTexture = CopyTexture2D((Texture2D)clothRenderer.material.GetTexture("_MainTex"));
            clothRenderer.material.SetTexture("_MainTex", copiedTexture);
            // The shadow lies 60% of the way from black to the cloth color, e.g. (1, 0.5, 0) gives
            // (0.6, 0.3, 0).
            Color shadowcolor = Color.Lerp(Color.black, clothColor, 0.6f);
            // The passes run in order on the same texture, so a replacement equal to a later
            // marker color gets replaced again.
            SetTextureColorChange(clothRenderer, Color.red, clothColor);
            SetTextureColorChange(clothRenderer, Color.blue, shadowcolor);
            SetTextureColorChange(clothRenderer, Color.magenta, RepositoryManager.Instance.GetColor(camp.ToString(), 1f));
        }

        /// <summary>
        /// Scans every pixel, replaces those equal to beforeColor, and uploads the edits with
        /// Apply. GetPixel and SetPixel need a CPU-readable texture.
        /// </summary>
        public void SetTextureColorChange(Renderer renderer, Color beforeColor, Color afterColor)
        {
            Texture2D texture = (Texture2D)renderer.material.GetTexture("_MainTex");
            for (int i = 0; i < texture.height; i++)
            {
                for (int j = 0; j < texture.width; j++)
                {
                    Color color = texture.GetPixel(j, i);
                    if (color == beforeColor)
                    {
                        texture.SetPixel(j, i, afterColor);
                    }
                }
            }
            texture.Apply();

            renderer.material.SetTexture("_MainTex", texture);
        }

        /// <summary>
        /// Copies pixel by pixel into a new texture with point filtering and clamped edges, so
        /// later recoloring leaves the source texture unchanged.
        /// </summary>
        public Texture2D CopyTexture2D(Texture2D copiedTexture)
        {
            Texture2D texture = new Texture2D(copiedTexture.width, copiedTexture.height);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int i = 0; i < texture.height; i++)
            {
                for (int j = 0; j < texture.width; j++)
                {
                    texture.SetPixel(j, i, copiedTexture.GetPixel(j, i));
                }
            }
            texture.Apply();
            return texture;
        }
    }
}
