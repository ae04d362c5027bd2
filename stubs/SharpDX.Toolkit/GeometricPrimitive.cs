// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System;
using System.Collections.Generic;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// The built-in shapes, centred on the origin, with outward normals and triangles wound
    /// counter-clockwise seen from outside.
    /// </summary>
    public class GeometricPrimitive : GeometricPrimitive<VertexPositionNormalTexture>
    {
        private GeometricPrimitive(GraphicsDevice graphicsDevice, List<VertexPositionNormalTexture> vertices, List<int> indices, bool toLeftHanded)
            : base(graphicsDevice, vertices.ToArray(), indices.ToArray(), toLeftHanded)
        {
        }

        /// <summary>
        /// A UV sphere: <c>tessellation</c> bands from pole to pole, twice as many around.
        /// </summary>
        public static class Sphere
        {
            /// <summary>
            /// Tessellation is not checked here, unlike SharpDX.Toolkit, which throws
            /// ArgumentOutOfRangeException below 3. A value of 0 here divides by zero into NaN
            /// positions.
            /// </summary>
            public static GeometricPrimitive New(GraphicsDevice device, float diameter = 1f, int tessellation = 16, bool toLeftHanded = false)
            {
                var vertices = new List<VertexPositionNormalTexture>();
                var indices = new List<int>();
                int rings = tessellation;
                int segments = tessellation * 2;
                float radius = diameter / 2f;
                for (int i = 0; i <= rings; i++)
                {
                    double latitude = i * Math.PI / rings - Math.PI / 2;
                    float y = (float)Math.Sin(latitude);
                    float xz = (float)Math.Cos(latitude);
                    for (int j = 0; j <= segments; j++)
                    {
                        double longitude = j * 2 * Math.PI / segments;
                        var normal = new Vector3((float)Math.Sin(longitude) * xz, y, (float)Math.Cos(longitude) * xz);
                        vertices.Add(new VertexPositionNormalTexture(normal * radius, normal, new Vector2((float)j / segments, 1f - (float)i / rings)));
                    }
                }
                int stride = segments + 1;
                for (int i = 0; i < rings; i++)
                {
                    for (int j = 0; j < segments; j++)
                    {
                        int a = i * stride + j;
                        int b = a + stride;
                        AddQuad(indices, a, a + 1, b + 1, b);
                    }
                }
                return new GeometricPrimitive(device, vertices, indices, toLeftHanded);
            }
        }

        /// <summary>
        /// A closed cylinder along Y, from -height/2 to height/2.
        /// </summary>
        public static class Cylinder
        {
            /// <summary>
            /// Tessellation is not checked here, unlike SharpDX.Toolkit, which throws
            /// ArgumentOutOfRangeException below 3.
            /// </summary>
            public static GeometricPrimitive New(GraphicsDevice device, float height = 1f, float diameter = 1f, int tessellation = 32, bool toLeftHanded = false)
            {
                var vertices = new List<VertexPositionNormalTexture>();
                var indices = new List<int>();
                float radius = diameter / 2f;
                var up = new Vector3(0f, height / 2f, 0f);
                for (int i = 0; i <= tessellation; i++)
                {
                    Vector3 normal = Around(i, tessellation);
                    float u = (float)i / tessellation;
                    vertices.Add(new VertexPositionNormalTexture(normal * radius + up, normal, new Vector2(u, 0f)));
                    vertices.Add(new VertexPositionNormalTexture(normal * radius - up, normal, new Vector2(u, 1f)));
                }
                for (int i = 0; i < tessellation; i++)
                {
                    int top = 2 * i;
                    AddQuad(indices, top + 1, top + 3, top + 2, top);
                }
                AddCap(vertices, indices, tessellation, radius, up, Vector3.UnitY);
                AddCap(vertices, indices, tessellation, radius, -up, -Vector3.UnitY);
                return new GeometricPrimitive(device, vertices, indices, toLeftHanded);
            }

            private static void AddCap(List<VertexPositionNormalTexture> vertices, List<int> indices, int tessellation, float radius, Vector3 centre, Vector3 normal)
            {
                int first = vertices.Count;
                vertices.Add(new VertexPositionNormalTexture(centre, normal, new Vector2(0.5f, 0.5f)));
                for (int i = 0; i < tessellation; i++)
                {
                    Vector3 around = Around(i, tessellation);
                    vertices.Add(new VertexPositionNormalTexture(around * radius + centre, normal, new Vector2(0.5f + around.X / 2f, 0.5f + around.Z / 2f)));
                }
                for (int i = 0; i < tessellation; i++)
                {
                    int current = first + 1 + i;
                    int next = first + 1 + (i + 1) % tessellation;
                    if (normal.Y > 0f)
                    {
                        AddTriangle(indices, first, current, next);
                    }
                    else
                    {
                        AddTriangle(indices, first, next, current);
                    }
                }
            }

            private static Vector3 Around(int i, int tessellation)
            {
                double angle = i * 2 * Math.PI / tessellation;
                return new Vector3((float)Math.Sin(angle), 0f, (float)Math.Cos(angle));
            }
        }

        /// <summary>
        /// A flat rectangle in the XY plane facing +Z, split into tessellation x tessellation cells.
        /// </summary>
        public static class Plane
        {
            public static GeometricPrimitive New(GraphicsDevice device, float sizeX = 1f, float sizeY = 1f, int tessellation = 1, bool toLeftHanded = false)
            {
                var vertices = new List<VertexPositionNormalTexture>();
                var indices = new List<int>();
                for (int y = 0; y <= tessellation; y++)
                {
                    for (int x = 0; x <= tessellation; x++)
                    {
                        float u = (float)x / tessellation;
                        float v = (float)y / tessellation;
                        var position = new Vector3((u - 0.5f) * sizeX, (v - 0.5f) * sizeY, 0f);
                        vertices.Add(new VertexPositionNormalTexture(position, Vector3.UnitZ, new Vector2(u, 1f - v)));
                    }
                }
                int stride = tessellation + 1;
                for (int y = 0; y < tessellation; y++)
                {
                    for (int x = 0; x < tessellation; x++)
                    {
                        int a = y * stride + x;
                        AddQuad(indices, a, a + 1, a + stride + 1, a + stride);
                    }
                }
                return new GeometricPrimitive(device, vertices, indices, toLeftHanded);
            }
        }

        /// <summary>
        /// A cube of edge <c>size</c>, four vertices per face so each face has its own normal.
        /// </summary>
        public static class Cube
        {
            public static GeometricPrimitive New(GraphicsDevice device, float size = 1f, bool toLeftHanded = false)
            {
                var vertices = new List<VertexPositionNormalTexture>();
                var indices = new List<int>();
                Vector3[] normals = { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
                foreach (Vector3 normal in normals)
                {
                    // side1 x side2 = normal, so corners taken -,-  +,-  +,+  -,+ run counter-clockwise.
                    var side1 = new Vector3(normal.Y, normal.Z, normal.X);
                    Vector3 side2 = Vector3.Cross(normal, side1);
                    int first = vertices.Count;
                    vertices.Add(new VertexPositionNormalTexture((normal - side1 - side2) * size / 2f, normal, new Vector2(0f, 1f)));
                    vertices.Add(new VertexPositionNormalTexture((normal + side1 - side2) * size / 2f, normal, new Vector2(1f, 1f)));
                    vertices.Add(new VertexPositionNormalTexture((normal + side1 + side2) * size / 2f, normal, new Vector2(1f, 0f)));
                    vertices.Add(new VertexPositionNormalTexture((normal - side1 + side2) * size / 2f, normal, new Vector2(0f, 0f)));
                    AddQuad(indices, first, first + 1, first + 2, first + 3);
                }
                return new GeometricPrimitive(device, vertices, indices, toLeftHanded);
            }
        }

        /// <summary>
        /// Two triangles over corners a, b, c, d given counter-clockwise.
        /// </summary>
        private static void AddQuad(List<int> indices, int a, int b, int c, int d)
        {
            AddTriangle(indices, a, b, c);
            AddTriangle(indices, a, c, d);
        }

        private static void AddTriangle(List<int> indices, int a, int b, int c)
        {
            indices.Add(a);
            indices.Add(b);
            indices.Add(c);
        }
    }
}
