/*
 * Keeps a UI graphic's outline as an array of equal-width line segments built from a vertex loop,
 * plus a customOffset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UserInterface.Generic
{
    public class LineRendererUI : MaskableGraphic
    {
        public class Line
        {
            public Vector2 start;
            public Vector2 end;
            public float width;

            public Line(Vector2 start, Vector2 end, float width)
            {
                this.start = start;
                this.end = end;
                this.width = width;
            }
        }

        public Vector2 customOffset;

        public Line[] lines { get; private set; } = new Line[0];

        public void Initialize(Vector2[] vertices, float thickness)
        {
            // A closed outline; two points make a single segment
            int count = vertices.Length > 2 ? vertices.Length : vertices.Length - 1;
            lines = new Line[Mathf.Max(count, 0)];
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = new Line(vertices[i], vertices[(i + 1) % vertices.Length], thickness);
            }
        }
    }
}
