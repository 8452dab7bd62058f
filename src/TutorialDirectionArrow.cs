/*
 * Draws a flat arrow in the graphic's color, with vertex positions given as fractions of the rect
 * size measured from the RectTransform's pivot. One triangle forms the head and two triangles form
 * the shaft.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public sealed class TutorialDirectionArrow : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vertices)
    {
        vertices.Clear();
        Rect rectangle = rectTransform.rect;
        Vector2[] corners =
        {
            new(-0.5f, 0f),
            new(0f, 0.5f),
            new(0.5f, 0f),
            new(-0.18f, 0f),
            new(0.18f, 0f),
            new(-0.18f, -0.5f),
            new(0.18f, -0.5f)
        };

        foreach (Vector2 corner in corners)
        {
            vertices.AddVert(
                new Vector3(corner.x * rectangle.width, corner.y * rectangle.height),
                color,
                Vector2.zero);
        }

        // Vertices 0–2 form the head, spanning the full width at y=0. Vertices 3–6 form a shaft
        // 0.36 of the width wide, running from y=0 down to half the height below.
        vertices.AddTriangle(0, 1, 2);
        vertices.AddTriangle(3, 4, 5);
        vertices.AddTriangle(4, 6, 5);
    }
}
