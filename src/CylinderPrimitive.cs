/*
 * Builds a cone mesh for the GeometricPrimitive base. The static constructor computes one index
 * list shared by every instance, and CreateVertices supplies per-instance positions scaled by
 * height and diameter. The indices rely on this vertex layout: 0 to 31 form the rim, 32 is the
 * apex and 33 is the base centre.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class CylinderPrimitive : GeometricPrimitive<VertexPositionNormal>
{
    private static readonly int[] Indices;

    /// <summary>
    /// A cone of the given height standing on a disc of the given diameter, with its tip on +Y and
    /// its base centred on the origin.
    /// </summary>
    public CylinderPrimitive(GraphicsDevice device, float height, float diameter)
        : base(device, CreateVertices(height, diameter), Indices)
    {
    }

    static CylinderPrimitive()
    {
        List<int> indices = new List<int>();
        for (int current = 0; current < 32; current++)
        {
            // Wraps the last rim vertex back to 0 (current 31 gives next 0), which closes the
            // ring.
            int next = (current + 1) % 32;
            // Each step adds a side triangle to the apex, then a base triangle to the centre with
            // its winding reversed so it faces the other way.
            indices.Add(32);
            indices.Add(current);
            indices.Add(next);
            indices.Add(33);
            indices.Add(next);
            indices.Add(current);
        }
        CylinderPrimitive.Indices = indices.ToArray();
    }

    private static VertexPositionNormal[] CreateVertices(float height, float diameter)
    {
        VertexPositionNormal[] vertices = new VertexPositionNormal[34];
        for (int i = 0; i < 32; i++)
        {
            // The angle steps by 2π/32, so i of 8 gives about π/2 and a rim point on +Z.
            float angle = (float)i * 6.2831855f / 32f;
            vertices[i] = new VertexPositionNormal
            {
                Normal = new Vector3((float)Math.Cos(angle), 0f, (float)Math.Sin(angle))
            };
            // The position reuses the unit radial normal, scaled by the radius.
            vertices[i].Position = diameter / 2f * vertices[i].Normal;
        }
        vertices[32] = new VertexPositionNormal
        {
            Position = height * Vector3.UnitY,
            Normal = Vector3.UnitY
        };
        vertices[33] = new VertexPositionNormal
        {
            Position = Vector3.Zero,
            Normal = -Vector3.UnitY
        };
        return vertices;
    }
}
