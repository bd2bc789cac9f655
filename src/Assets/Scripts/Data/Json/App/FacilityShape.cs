using UnityEngine;

namespace Data.Json.App
{
    /// <summary>
    /// A predefined facility outline in unit space (-0.5..0.5, centred on 0), wound like UserEntity's vertices
    /// (bottom left, up the left side, clockwise with y up), with its triangulation
    /// </summary>
    public class FacilityShape
    {
        public enum ShapeID
        {
            Rectangle = 0,
            LShape = 1,
            TShape = 2,
            UShape = 3
        }

        public ShapeID id;
        public string name;

        public Vector2[] vertices { get; private set; } = new Vector2[0];
        public int[] triangles { get; private set; } = new int[0];

        public void GenerateMesh()
        {
            switch (id)
            {
                case ShapeID.LShape:
                    // A square without its top right quarter
                    vertices = new Vector2[]
                    {
                        new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0f, 0.5f),
                        new Vector2(0f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, -0.5f)
                    };
                    triangles = new int[] { 3, 4, 5, 3, 5, 0, 3, 0, 1, 3, 1, 2 };
                    break;

                case ShapeID.TShape:
                    // A full-width bar over the top half, a half-width stem below it
                    vertices = new Vector2[]
                    {
                        new Vector2(-0.25f, -0.5f), new Vector2(-0.25f, 0f), new Vector2(-0.5f, 0f), new Vector2(-0.5f, 0.5f),
                        new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0f), new Vector2(0.25f, 0f), new Vector2(0.25f, -0.5f)
                    };
                    triangles = new int[] { 0, 1, 6, 6, 7, 0, 2, 3, 4, 4, 5, 2 };
                    break;

                case ShapeID.UShape:
                    // A square with a half-width notch in the middle of its top half
                    vertices = new Vector2[]
                    {
                        new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(-0.25f, 0.5f), new Vector2(-0.25f, 0f),
                        new Vector2(0.25f, 0f), new Vector2(0.25f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f)
                    };
                    triangles = new int[] { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 7, 7, 4, 5, 7, 5, 6 };
                    break;

                default:
                    vertices = new Vector2[]
                    {
                        new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f)
                    };
                    triangles = new int[] { 0, 1, 2, 2, 3, 0 };
                    break;
            }
        }
    }
}
