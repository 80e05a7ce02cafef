/*
 * Sets a unit's hair. SetHelmStatus switches between the normal and the helmet hair renderer, and
 * SetHairColor gives the normal hair a texture whose cyan marker pixels carry the hair color.
 * Recolored textures are shared through a pool in SpriteManager, keyed by style and color id.
 */
using UnityEngine;

namespace EllaLor
{
    public class HumanUnitHair : MonoBehaviour {

		public Renderer defaultHairRenderer;
		public Renderer helmedHairRenderer;

		public void SetHelmStatus(bool value)
		{
			// Both renderers switch only when a default hair renderer exists, and
			// helmedHairRenderer must then be assigned too.
			if(defaultHairRenderer != null)
			{
				defaultHairRenderer.enabled = !value;
				helmedHairRenderer.enabled = value;
			}
		}

		/// <summary>
		/// Returns true when the texture came from the pool, and false when a new one was made or
		/// there is no default renderer. For example, style 2 with "hair_A" uses the key
		/// "hairStyle_2_hair_A".
		/// </summary>
		public bool SetHairColor(int hairStyle, string hairColorId)
		{
			bool isFromPool = false;
			Color hairColor = RepositoryManager.Instance.GetColor(hairColorId);
			if(defaultHairRenderer != null)
			{
				Texture2D hairStyleTexture;

				// hair
				Texture2D pooledTexture = SpriteManager.Instance.GetHairTexture("hairStyle_"+hairStyle+"_"+hairColorId);
				if(pooledTexture != null)
				{
					hairStyleTexture = pooledTexture;
					isFromPool = true;
				}
				else
				{
					// On a pool miss the current default texture is copied, named and pooled; the
					// pooled object is the same one recolored below.
					hairStyleTexture = CopyTexture2D((Texture2D)defaultHairRenderer.material.GetTexture("_MainTex"));
					hairStyleTexture.name = "copiedtexture_hairStyle_"+hairStyle+"_"+hairColorId;
					SpriteManager.Instance.AddHairTexture("hairStyle_"+hairStyle+"_"+hairColorId, hairStyleTexture);
				}
				defaultHairRenderer.material.SetTexture("_MainTex", hairStyleTexture);
				// Runs for pooled textures too; pixels already recolored are no longer cyan, so a
				// repeat pass only touches leftovers.
				SetTextureColorChange(defaultHairRenderer, Color.cyan, hairColor);
			}

			return isFromPool;
		}

		/// <summary>
		/// Same marker replacement as in HumanUnitCloth: every pixel equal to beforeColor is
		/// replaced, then Apply uploads the edits.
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
		/// Pixel-by-pixel copy with point filtering and clamped edges, so recoloring never edits
		/// the source texture.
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
					texture.SetPixel(j, i, copiedTexture.GetPixel(j,i));
				}
			}
			texture.Apply();
			return texture;
		}
	}
}
