/*
 * Stores an immutable triangle whose unit normal and area are computed once in the constructor. If
 * the cross product's length is at most float.Epsilon, the triangle counts as degenerate: its
 * normal is zero and its area is 0. The angle and distance queries then fall back to simpler
 * results.
 */
using System;

internal sealed class Triangle
{
    public readonly Vector32 VertexA;
    public readonly Vector32 VertexB;
    public readonly Vector32 VertexC;
    public readonly Vector32 Normal;
    public readonly double Area;
    public static readonly Triangle Empty = new Triangle(Vector32.Zero, Vector32.Zero, Vector32.Zero);

    public Triangle(Vector32 vertexA, Vector32 vertexB, Vector32 vertexC)
    {
        VertexA = vertexA;
        VertexB = vertexB;
        VertexC = vertexC;
        Normal = Vector32.Cross(vertexB - vertexA, vertexC - vertexA);
        // This is the length of the cross product, which is twice the triangle's geometric area.
        Area = Normal.Length();

        if (Area > float.Epsilon)
        {
            Normal /= Area;
        }
        else
        {
            Normal = Vector32.Zero;
            Area = 0d;
        }
    }

    public bool IsDegenerate()
    {
        return Area == 0d;
    }

    public Triangle Flipped()
    {
        // Swapping A and B reverses the winding, so the new normal points the opposite way.
        return new Triangle(VertexB, VertexA, VertexC);
    }

    public Triangle Project(Vector42 transform, Vector32 movement)
    {
        return null;
    }

    public float AngleTo(Triangle triangle)
    {
        if (IsDegenerate() || triangle.IsDegenerate()) return 0f;

        // Clamping the dot product to [-1, 1] keeps Acos from returning NaN when rounding pushes
        // it slightly outside that range.
        return (float)Math.Acos(Math.Max(-1d, Math.Min(1d, (double)Vector32.Dot(Normal, triangle.Normal))));
    }

    public double SignedDistance(Vector32 point)
    {
        var offset = point - VertexA;

        if (IsDegenerate())
        {
            // With no usable normal, this falls back to the distance from VertexA.
            return offset.Length();
        }

        return Vector32.Dot(offset, Normal);
    }

    public double Distance(Vector32 point)
    {
        return Math.Abs(SignedDistance(point));
    }
}
