/*
 * Holds a textured polygon mesh (vertices, triangle indices, UVs and texture) for a UI graphic and
 * derives offset, the centre of the vertices' bounding box.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Generic
{
    public class PolygonRenderer : MaskableGraphic
    {
        public Vector2[] vertices { get; private set; } = new Vector2[0];
        public int[] triangles { get; private set; } = new int[0];
        public Vector2[] uvs { get; private set; } = new Vector2[0];
        public Texture texture { get; private set; }

        public Vector2 offset { get; private set; }

        public void Initialize(Vector2[] vertices, int[] triangles, Vector2[] uvs, Texture texture)
        {
            this.vertices = vertices;
            this.triangles = triangles;
            this.uvs = uvs;
            this.texture = texture;

            if (vertices.Length == 0)
            {
                offset = Vector2.zero;
                return;
            }

            // Example: vertices (0,0), (4,0) and (4,2) give min (0,0), max (4,2) and offset (2,1).
            // Starting from the first vertex rather than from zero keeps the box right when every
            // point has negative coordinates.
            Vector2 min = vertices[0];
            Vector2 max = vertices[0];
            for (int i = 1; i < vertices.Length; i++)
            {
                min = Vector2.Min(min, vertices[i]);
                max = Vector2.Max(max, vertices[i]);
            }
            offset = (min + max) / 2f;
        }
    }
}
