/*
 * Draws an outline around a UI graphic by appending eight offset, tinted copies of its vertices:
 * the four diagonals plus left, right, up and down at effectDistance. Each property setter marks
 * the graphic's vertices dirty so that ModifyMesh runs again. ModifyMesh copies the vertex stream
 * and calls ApplyShadow once per direction. Each call covers only the vertices appended by the
 * previous call, and then the mesh is replaced with the enlarged stream. When a best-fit Text sits
 * on the same object, the offsets shrink with the chosen font size.
 */
namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Effects/Extensions/Nicer Outline")]
    public class NicerOutline : BaseMeshEffect
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        [SerializeField]
        private bool m_UseGraphicAlpha = true;

        public Color effectColor
        {
            get
            {
                return this.m_EffectColor;
            }
            set
            {
                this.m_EffectColor = value;
                if (this.graphic != null)
                {
                    this.graphic.SetVerticesDirty();
                }
            }
        }

        public Vector2 effectDistance
        {
            get
            {
                return this.m_EffectDistance;
            }
            set
            {
                // Each axis is clamped to ±600 independently, so (700, -5) is stored as (600, -5).
                // Assigning the value already stored returns without dirtying the mesh.
                if (value.x > 600f)
                {
                    value.x = 600f;
                }
                if (value.x < -600f)
                {
                    value.x = -600f;
                }
                if (value.y > 600f)
                {
                    value.y = 600f;
                }
                if (value.y < -600f)
                {
                    value.y = -600f;
                }
                if (this.m_EffectDistance == value)
                {
                    return;
                }
                this.m_EffectDistance = value;
                if (this.graphic != null)
                {
                    this.graphic.SetVerticesDirty();
                }
            }
        }

        public bool useGraphicAlpha
        {
            get
            {
                return this.m_UseGraphicAlpha;
            }
            set
            {
                this.m_UseGraphicAlpha = value;
                if (this.graphic != null)
                {
                    this.graphic.SetVerticesDirty();
                }
            }
        }

        /// <summary>
        /// Each vertex in [start, end) is appended unchanged, and its original slot is overwritten
        /// with the shifted, tinted copy. The untouched originals therefore move to the end of the
        /// list, where they are drawn over the shadows.
        /// </summary>
        protected void ApplyShadowZeroAlloc(System.Collections.Generic.List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            // Doubling the capacity covers the end-start appends, since that range never exceeds
            // Count, so Add does not reallocate inside the loop.
            int num = verts.Count * 2;
            if (verts.Capacity < num)
            {
                verts.Capacity = num;
            }
            for (int i = start; i < end; i++)
            {
                UIVertex item = verts[i];
                verts.Add(item);
                Vector3 position = item.position;
                position.x += x;
                position.y += y;
                item.position = position;
                Color32 color2 = color;
                if (this.m_UseGraphicAlpha)
                {
                    // Scales the shadow alpha by the source vertex alpha with integer division.
                    // For example, a color alpha of 128 and a vertex alpha of 100 give 128*100/255
                    // = 50. A vertex alpha of 0 hides its shadow.
                    color2.a = (byte)((int)color2.a * (int)verts[i].color.a / 255);
                }
                item.color = color2;
                verts[i] = item;
            }
        }

        protected void ApplyShadow(System.Collections.Generic.List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            int num = verts.Count * 2;
            if (verts.Capacity < num)
            {
                verts.Capacity = num;
            }
            this.ApplyShadowZeroAlloc(verts, color, start, end, x, y);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!this.IsActive())
                return;
           
            
            System.Collections.Generic.List<UIVertex> verts = new System.Collections.Generic.List<UIVertex>();
            vh.GetUIVertexStream(verts);

            var text = GetComponent<Text>();
            float scale = 1;
            // Best fit scales the distance by the ratio of the used size to max size minus one.
            // For example, size 20 with a maximum of 41 gives 0.5, so the default (1, -1) becomes
            // (0.5, -0.5).
            if (text && text.resizeTextForBestFit)
            {
                scale = ((float) text.cachedTextGenerator.fontSizeUsedForBestFit) / (text.resizeTextMaxSize - 1);
            }

            float x = effectDistance.x * scale;
            float y = effectDistance.y * scale;
            int num5 = 0;
            // count records where the current originals begin, so each pass shadows only the N
            // originals moved to the end by the previous pass. With N input vertices, the stream
            // ends as 8N shadow vertices followed by the N originals, 9N in all.
            int count = verts.Count;
            this.ApplyShadow(verts, effectColor, num5, verts.Count, x, y);
            num5 = count;
            count = verts.Count;
            this.ApplyShadow(verts, effectColor, num5, verts.Count, x, -y);
            num5 = count;
            count = verts.Count;
            this.ApplyShadow(verts, effectColor, num5, verts.Count, -x, y);
            num5 = count;
            count = verts.Count;
            this.ApplyShadow(verts, effectColor, num5, verts.Count, -x, -y);
            num5 = count;
            count = verts.Count;
            this.ApplyShadow(verts, effectColor, num5, verts.Count, x, 0f);
            num5 = count;
            count = verts.Count;
            this.ApplyShadow(verts, effectColor, num5, verts.Count, -x, 0f);
            num5 = count;
            count = verts.Count;
            this.ApplyShadow(verts, effectColor, num5, verts.Count, 0f, y);
            num5 = count;
            count = verts.Count;
            this.ApplyShadow(verts, effectColor, num5, verts.Count, 0f, -y);
            // The stream from GetUIVertexStream is a triangle list, and every pass copies whole
            // ranges, so the enlarged list is still valid triangles.
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
