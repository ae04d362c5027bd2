/*
 * Builds a shaded triangle mesh from the depth pixels of a short window of tracked frames and
 * draws it with a BasicEffect. SetSampleWindow picks up to seven frames around a center frame, and
 * then Refresh runs the pipeline: temporal averaging through BilateralDepthFilter.ExtractTile,
 * optional spatial smoothing, projection of each pixel through the center frame's ray cache,
 * triangle building with a depth-range filter, and upload to GPU buffers. Refresh also runs when
 * SmoothingMode or TemporalAveragingVicinity changes. Initialize must run before Update and Draw,
 * because it creates the effect and resolves the camera view they use. Draw renders the same
 * indexes twice, once from each of two vertex buffers whose normals differ only in sign.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Gallabex.Visualization;
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Primitive mesh container of both mesh data and device resources
/// ready to be drawed with a <see cref="BasicEffect"/> or derived <see cref="Effect"/>.
/// </summary>
internal sealed class DepthSmoothingRenderer : RenderComponent
{
    /// <summary>
    /// Number of triangles in the current mesh. Zero means no frame is selected, and Draw then
    /// draws nothing. Each triangle uses three entries of the index buffer.
    /// </summary>
    private int polygonCount;

    /// <summary>
    /// Primitive vertex buffer data (CPU).
    /// </summary>
    private VertexPositionNormal[] vertexData;

    /// <summary>
    /// Primitive vertex buffer data (GPU).
    /// </summary>
    private SharpDX.Toolkit.Graphics.Buffer<VertexPositionNormal> vertexBuffer;

    /// <summary>
    /// Primitive normal vertex buffer data (GPU).
    /// </summary>
    private SharpDX.Toolkit.Graphics.Buffer<VertexPositionNormal> normalVertexBuffer;

    /// <summary>
    /// Primitive default vertex input layout (GPU).
    /// </summary>
    private readonly VertexInputLayout vertexInputLayout;

    /// <summary>
    /// Primitive index data (CPU).
    /// </summary>
    private int[] indexData;

    /// <summary>
    /// Primitive index buffer data (GPU).
    /// </summary>
    private Buffer<int> indexBuffer;

    /// <summary>
    /// A basic-shader used for rendering the mesh.
    /// </summary>
    private BasicEffect basicEffect;

    /// <summary>
    /// Camera view resolved from the service registry in Initialize. Update uses it to orient the
    /// lights and apply camera matrices, and Draw reads its Mirror flag to pick the cull direction.
    /// </summary>
    private ICameraView primitiveDrawPipe;

    /// <summary>
    /// Metrics trackers for the frames in the current sample window, ordered by frame index. Null
    /// means no window is selected, and Refresh then clears the mesh.
    /// </summary>
    private TileView[] normalRecentFrames;

    /// <summary>
    /// Position of the center frame inside normalRecentFrames, not inside the full frame list.
    /// </summary>
    private int centerRecentFrameIndex;

    /// <summary>
    /// Output of the temporal averaging step. It only ever grows, to twice the tile area whenever
    /// it becomes too small, so a later tile of the same or smaller size reuses it.
    /// </summary>
    private FixedValue[] temporalAveragingFrames;
    /// <summary>
    /// Output of the spatial smoothing step, sized like temporalAveragingFrames. Refresh reads the
    /// vertex depths from this array, not from the temporal buffer.
    /// </summary>
    private FixedValue[] smoothedFrames;

    private DepthSmoothingMode smoothingMode;

    /// <summary>
    /// Passed unchanged to ExtractTile as its vicinity argument. Its meaning is defined by that
    /// filter.
    /// </summary>
    private int temporalAveragingVicinity;

    /// <summary>
    /// Only the input layout is created here. The effect, the camera view and the mesh buffers need
    /// the graphics device and services, so they are created later in Initialize and Refresh.
    /// </summary>
    public DepthSmoothingRenderer(IServiceRegistry registry) : base(registry)
    {
        vertexInputLayout = VertexInputLayout.New<VertexPositionNormal>(0);

        Enabled = true;
        Visible = true;
    }

    public DepthSmoothingMode SmoothingMode
    {
        get
        {
            return smoothingMode;
        }

        set
        {
            // The mesh is rebuilt only when the value changes, so setting the same mode again
            // costs nothing.
            if (value != smoothingMode)
            {
                smoothingMode = value;
                this.Refresh();
            }
        }
    }

    public int TemporalAveragingVicinity
    {
        get
        {
            return temporalAveragingVicinity;
        }

        set
        {
            // As with SmoothingMode, a change rebuilds the mesh at once through Refresh.
            if (value != this.temporalAveragingVicinity)
            {
                temporalAveragingVicinity = value;
                this.Refresh();
            }
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        // ToDispose ties the effect's lifetime to this component. Update and Draw dereference
        // basicEffect without a null check, so they depend on this call having run.
        basicEffect = ToDispose(new BasicEffect(GetGraphicsDevice()));

        basicEffect.EnableDefaultLighting();
        basicEffect.AmbientLightColor = new Vector3(0.3f);
        basicEffect.SpecularColor = Vector3.Zero;
        basicEffect.DiffuseColor = Color.White.ToVector4();

        basicEffect.DirectionalLight0.Enabled = true;
        basicEffect.DirectionalLight0.DiffuseColor = new Vector3(0.7f);

        basicEffect.DirectionalLight1.Enabled = true;
        basicEffect.DirectionalLight1.DiffuseColor = new Vector3(0.35f);

        basicEffect.DirectionalLight2.Enabled = false;

        basicEffect.VertexColorEnabled = false;
        basicEffect.PreferPerPixelLighting = true;
        // Combined with the alpha blend set in Draw, this leaves the surface slightly
        // translucent.
        basicEffect.Alpha = 0.9f;

        // Throws if no ICameraView is registered, so a missing camera fails here at initialization
        // and not later during a frame.
        primitiveDrawPipe = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(GetServices());
    }

    public override void Update()
    {
        // The light directions are fixed vectors that are re-oriented against the current view on
        // every update, so the lighting stays in the same place relative to the viewer as the
        // camera moves.
        Vector3 lightDirection = Vector3.Normalize(new Vector3(1, -7, -2));
        basicEffect.DirectionalLight0.Direction = VectorExtensions.OrientToView(lightDirection, primitiveDrawPipe);

        lightDirection = Vector3.Normalize(new Vector3(0, 1, -10));
        basicEffect.DirectionalLight1.Direction = VectorExtensions.OrientToView(lightDirection, primitiveDrawPipe);

        EffectHelpers.ApplyCamera(this.basicEffect, primitiveDrawPipe);
    }

    public override void Draw()
    {
        // When polygonCount is zero, nothing is drawn: no window is selected, or every triangle
        // was rejected.
        if (polygonCount > 0)
        {
            GetGraphicsDevice().SetDepthStencilState(GetGraphicsDevice().DepthStencilStates.Default, 0);
            GetGraphicsDevice().SetBlendState(GetGraphicsDevice().BlendStates.AlphaBlend);

            // First pass: cull direction chosen from Mirror, drawing vertexBuffer, which holds the
            // normals as accumulated.
            EffectHelpers.UseCullFront(this.GetGraphicsDevice(), primitiveDrawPipe.Mirror);
            EffectHelpers.ApplyEachPass(() =>
            {
                GetGraphicsDevice().SetVertexBuffer<VertexPositionNormal>(0, this.vertexBuffer, 0);
                GetGraphicsDevice().SetVertexInputLayout(vertexInputLayout);
                GetGraphicsDevice().SetIndexBuffer(indexBuffer, true, 0);
                GetGraphicsDevice().DrawIndexed(PrimitiveType.TriangleList, 3 * polygonCount, 0, 0);
            }, basicEffect);

            // Second pass: the opposite cull direction, drawing normalVertexBuffer, whose normals
            // were negated in FlushValuesToGpu. Faces hidden in the first pass are drawn here, and
            // they are lit with the flipped normals.
            EffectHelpers.UseCullBack(GetGraphicsDevice(), primitiveDrawPipe.Mirror);
            EffectHelpers.ApplyEachPass(WriteNormalLines, basicEffect);
        }
    }

    public void SetSampleWindow(IReadOnlyList<TrackingSession> allFrames, int centerFrameIndex)
    {
        // A null list or an out-of-range center drops the window. The Refresh call below then sets
        // polygonCount to zero.
        if (allFrames == null || centerFrameIndex < 0 || centerFrameIndex >= allFrames.Count)
        {
            this.normalRecentFrames = null;
            this.centerRecentFrameIndex = 0;
        }
        else
        {
            // The window is clamped to the list bounds. Example: 10 frames and center 1 give first
            // 0 and last 4, so the array holds 5 trackers and the center index becomes 1.
            int firstSelectedFrame = Math.Max(0, centerFrameIndex - 3);
            int lastSelectedFrame = Math.Min(allFrames.Count - 1, centerFrameIndex + 3);

            int requiredSize = (lastSelectedFrame + 1) - firstSelectedFrame;
            // The array is reused when the window size is unchanged. Every slot is overwritten by
            // the loop below, so no stale trackers remain.
            if (this.normalRecentFrames == null || this.normalRecentFrames.Length != requiredSize)
            {
                this.normalRecentFrames = new TileView[requiredSize];
            }

            for (int frameIndex = firstSelectedFrame; frameIndex <= lastSelectedFrame; frameIndex++)
            {
                this.normalRecentFrames[frameIndex - firstSelectedFrame] = allFrames[frameIndex].GetMetricsTracker();
            }
            this.centerRecentFrameIndex = centerFrameIndex - firstSelectedFrame;
        }

        // The mesh is rebuilt even when the window is cleared, so the drawn mesh always matches
        // the selection.
        Refresh();
    }

    private void Refresh()
    {
        // Guards against a missing window or a center index outside it. Setting polygonCount to
        // zero is all that Draw needs in order to skip drawing.
        if (this.normalRecentFrames == null || centerRecentFrameIndex < 0 || centerRecentFrameIndex >= this.normalRecentFrames.Length)
        {
            polygonCount = 0;
        }
        else
        {
            // Applies a time-based averaging to the depth pixels accouring to
            // the choice of user
            BilateralDepthFilter.ExtractTile(
                this.normalRecentFrames,
                centerRecentFrameIndex,
                TemporalAveragingVicinity,
                null,
                out _,
                out _,
                out Size3 depthBufferInfo);

            // Only the size output of the null-buffer call above is used here, to grow
            // temporalAveragingFrames before the second call fills it.
            if (temporalAveragingFrames == null || temporalAveragingFrames.Length < depthBufferInfo.Area())
            {
                temporalAveragingFrames = new FixedValue[depthBufferInfo.Area() * 2];   // Over-allocate to avoid repeated re-allocations
            }
            // This call fills the buffer and also returns the column and row offset of the tile.
            // These offsets are added to the tile coordinates when rays are looked up in the full
            // frame.
            BilateralDepthFilter.ExtractTile(
                this.normalRecentFrames,
                centerRecentFrameIndex,
                TemporalAveragingVicinity,
                temporalAveragingFrames,
                out int columnOffset,
                out int rowOffset,
                out depthBufferInfo);

            int vertexCount = depthBufferInfo.Area();
            // Each cell between four neighboring pixels can hold at most two triangles, which take
            // six indexes. Example: a 4 x 3 tile has 12 vertices and at most 3 x 2 x 6 = 36
            // indexes. This upper bound sizes the buffers, and the real count is
            // computedIndexCount.
            int indexCount = (depthBufferInfo.GetWidth() - 1) * (depthBufferInfo.Height - 1) * 6;
            EnsureMeshBuffers(vertexCount, indexCount);

            // Compute spatial averages for the resulting depth buffer
            this.ApplySpatialSmoothingFunction(this.temporalAveragingFrames, depthBufferInfo);

            // Fill vertex buffer
            PixelRayCache rayCache = normalRecentFrames[centerRecentFrameIndex].GetSource();
            int vertexDataIndex, i, j, computedIndexCount;
            // Vertices are written row by row, so the vertex of pixel (j, i) lands at index i *
            // width + j. The triangle code depends on this layout.
            int height = depthBufferInfo.Height;
            int width = depthBufferInfo.GetWidth();
            vertexDataIndex = 0;
            computedIndexCount = 0;
            for (i = 0; i < height; i++)
            {
                for (j = 0; j < width; j++)
                {
                    FixedValue currentFrame = this.smoothedFrames[depthBufferInfo.ToIndex(j, i)];
                    // A pixel without a valid depth gets position zero. Its Z of 0 then fails
                    // CheckFromIndex, so no triangle uses it.
                    Vector32? point = currentFrame.IsValid ?
                        rayCache.GetRay(j + columnOffset, i + rowOffset, currentFrame) :
                        (Vector32?)null;
                    // The normal is reset here because the vertex array is reused between
                    // refreshes. Triangles are only built from vertices already written in this
                    // pass, so no normal from an earlier mesh is accumulated.
                    this.vertexData[vertexDataIndex++] = new VertexPositionNormal()
                    {
                        Position = (point != null) ? VectorExtensions.ToVector3(point.Value) : Vector3.Zero,
                        Normal = Vector3.Zero,
                    };

                    // Once the pixel at (j, i) is written, all four corners of the cell to its
                    // upper left exist, so that cell can be triangulated. The first row and the
                    // first column start no cell.
                    if (j > 0 && i > 0)
                    {
                        CreateTreangleConsidering3x3NeighbourVertecies(vertexDataIndex - 1, width, ref computedIndexCount);
                    }
                }
            }

            // Only triangles that passed the depth filter count, so polygonCount can be lower than
            // the bound computed above.
            polygonCount = computedIndexCount / 3;

            // The upload has to come after triangulation, because building the triangles completes
            // the normals.
            FlushValuesToGpu(vertexDataIndex, computedIndexCount);
        }
    }

    private void ApplySpatialSmoothingFunction(FixedValue[] sourceFrames, Size3 depthBufferInfo)
    {
        // Grows to twice the area, in the same way as temporalAveragingFrames, so repeated
        // refreshes do not reallocate.
        if (smoothedFrames == null || smoothedFrames.Length < depthBufferInfo.Area())
        {
            smoothedFrames = new FixedValue[depthBufferInfo.Area() * 2];
        }

        switch (SmoothingMode)
        {
            case DepthSmoothingMode.None:
                // With no smoothing, exactly one tile's worth of entries is copied. Entries past
                // the area are left as they were.
                Array.Copy(sourceFrames, smoothedFrames, depthBufferInfo.Area());
                return;
            case DepthSmoothingMode.Mean5x5:
                // The last argument is the half-width of the kernel: 2 for the 5x5 modes and 3 for
                // the 7x7 modes.
                BilateralDepthFilter.ApplyBilateralFilter(sourceFrames, smoothedFrames, depthBufferInfo, BilateralDepthFilter.KernelRowOffsets, 2);
                return;
            case DepthSmoothingMode.Mean7x7:
                BilateralDepthFilter.ApplyBilateralFilter(sourceFrames, smoothedFrames, depthBufferInfo, BilateralDepthFilter.KernelRowWeights, 3);
                return;
            case DepthSmoothingMode.Gaussian5x5:
                BilateralDepthFilter.ApplyBilateralFilter(sourceFrames, smoothedFrames, depthBufferInfo, BilateralDepthFilter.KernelColumnOffsets, 2);
                return;
            case DepthSmoothingMode.Gaussian7x7:
                BilateralDepthFilter.ApplyBilateralFilter(sourceFrames, smoothedFrames, depthBufferInfo, BilateralDepthFilter.KernelColumnWeights, 3);
                return;
        }

        // Reached only for an enum value that no case handles. Every handled case returns early.
        throw new NotSupportedException();
    }

    private void CreateTreangleConsidering3x3NeighbourVertecies(int currentIndex, int width, ref int computedIndexCount)
    {
        // The four corners of one cell, named as in the code. rt is the current pixel (j, i), ct
        // is (j-1, i), cb is (j-1, i-1) one row up, and lt is (j, i-1).
        int rtVertexIndex = currentIndex;
        int ctVertexIndex = rtVertexIndex - 1;
        int cbVertexIndex = ctVertexIndex - width;
        int ltVertexIndex = cbVertexIndex + 1;

        // A corner is usable only when its depth is negative, which excludes the zero positions
        // given to invalid pixels.
        bool checkCbVertexIndex = CheckFromIndex(ref vertexData[cbVertexIndex]);
        bool checkLtVertexIndex = CheckFromIndex(ref vertexData[ltVertexIndex]);
        bool checkCtVertexIndex = CheckFromIndex(ref vertexData[ctVertexIndex]);
        bool checkRtVertexIndex = CheckFromIndex(ref vertexData[rtVertexIndex]);

        // With all four corners valid, the cell is split along the cb–rt diagonal into two
        // triangles. With exactly three valid, the one triangle those three form is built. With
        // two or fewer, nothing is built. Each candidate still has to pass the depth-range test.
        if (checkCbVertexIndex)
        {
            if (checkRtVertexIndex)
            {
                if (checkLtVertexIndex) CreateNormalizedTriangle(cbVertexIndex, ltVertexIndex, rtVertexIndex, ref computedIndexCount);
                if (checkCtVertexIndex) CreateNormalizedTriangle(cbVertexIndex, rtVertexIndex, ctVertexIndex, ref computedIndexCount);
            }
            else if (checkLtVertexIndex && checkCtVertexIndex)
            {
                CreateNormalizedTriangle(cbVertexIndex, ltVertexIndex, ctVertexIndex, ref computedIndexCount);
            }
        }
        else if (checkLtVertexIndex && checkCtVertexIndex && checkRtVertexIndex)
        {
            CreateNormalizedTriangle(ltVertexIndex, rtVertexIndex, ctVertexIndex, ref computedIndexCount);
        }
    }

    private void CreateNormalizedTriangle(int vertexIndex1, int vertexIndex2, int vertexIndex3, ref int computedIndexCount)
    {
        // Triangles whose corner depths differ by this much or more are dropped, so that no
        // surface is stretched across a depth jump.
        const float depthRangeThreshold = 0.2F;

        int unrolledVertexIndex1 = vertexIndex1;
        int unrolledVertexIndex2 = vertexIndex2;
        int unrolledVertexIndex3 = vertexIndex3;
        float row1 = vertexData[unrolledVertexIndex1].Position.Z;
        float row2 = vertexData[unrolledVertexIndex2].Position.Z;
        float row3 = vertexData[unrolledVertexIndex3].Position.Z;
        float largestRowValue, smallestRowValue;
        // Finds the largest and smallest of the three Z values without sorting. Example: Z of
        // -1.0, -1.1 and -1.15 takes the branch where row1 is not below row2 and row2 is above
        // row3, giving largest -1.0 and smallest -1.15. The range is 0.15, so the triangle is
        // kept.
        if (row1 < row2)
        {
            if (row2 < row3)
            {
                largestRowValue = row3;
                smallestRowValue = row1;
            }
            else if (row1 < row3)
            {
                largestRowValue = row2;
                smallestRowValue = row1;
            }
            else
            {
                largestRowValue = row2;
                smallestRowValue = row3;
            }
        }
        else if (row2 > row3)
        {
            largestRowValue = row1;
            smallestRowValue = row3;
        }
        else if (row1 > row3)
        {
            largestRowValue = row1;
            smallestRowValue = row2;
        }
        else
        {
            largestRowValue = row3;
            smallestRowValue = row2;
        }

        float depthRange = largestRowValue - smallestRowValue;
        if (depthRange < depthRangeThreshold)
        {
            // Indexes are stored in the order the caller passed them, so the winding of each
            // triangle comes from the pattern chosen in
            // CreateTreangleConsidering3x3NeighbourVertecies.
            indexData[computedIndexCount++] = vertexIndex1;
            indexData[computedIndexCount++] = vertexIndex2;
            indexData[computedIndexCount++] = vertexIndex3;

            Vector3 originOffset1;
            Vector3 originOffset2;
            Vector3.Subtract(ref vertexData[vertexIndex2].Position, ref vertexData[vertexIndex1].Position, out originOffset1);
            Vector3.Subtract(ref vertexData[vertexIndex3].Position, ref vertexData[vertexIndex1].Position, out originOffset2);
            Vector3 surfaceNormal;
            // The face normal is the unnormalized cross product, and it is added to each corner's
            // running sum. Larger triangles therefore weigh more in a vertex normal, and the sums
            // are not normalized here.
            Vector3.Cross(ref originOffset2, ref originOffset1, out surfaceNormal);
            Vector3.Add(ref vertexData[vertexIndex1].Normal, ref surfaceNormal, out vertexData[vertexIndex1].Normal);
            Vector3.Add(ref vertexData[vertexIndex2].Normal, ref surfaceNormal, out vertexData[vertexIndex2].Normal);
            Vector3.Add(ref vertexData[vertexIndex3].Normal, ref surfaceNormal, out vertexData[vertexIndex3].Normal);
        }
    }

    private void FlushValuesToGpu(int vertexCountToCopy, int indexCountToCopy)
    {
        // The vertex buffer gets the normals as accumulated. The normals are then negated in
        // place, and the same positions with flipped normals fill normalVertexBuffer. After this
        // call vertexData holds the negated normals, which matters only until the next Refresh
        // resets them.
        this.vertexBuffer.SetData(vertexData, 0, vertexCountToCopy, 0, SharpDX.Toolkit.Graphics.SetDataOptions.NoOverwrite);

        for (int vertexIndex = 0; vertexIndex < vertexCountToCopy; vertexIndex++)
        {
            Vector3.Negate(ref vertexData[vertexIndex].Normal, out vertexData[vertexIndex].Normal);
        }

        this.normalVertexBuffer.SetData(vertexData, 0, vertexCountToCopy, 0, SharpDX.Toolkit.Graphics.SetDataOptions.NoOverwrite);
        this.indexBuffer.SetData(indexData, 0, indexCountToCopy, 0, SharpDX.Toolkit.Graphics.SetDataOptions.NoOverwrite);
    }

    private void EnsureMeshBuffers(int vertexDatagramCount, int indexDatagramCount)
    {
        // Buffers only grow. The CPU array and both vertex buffers are replaced together, so they
        // always share one length and the uploads in FlushValuesToGpu fit.
        if (this.vertexBuffer == null ||
           this.vertexBuffer.ElementCount < vertexDatagramCount)
        {
            RemoveAndDispose(ref this.vertexBuffer);
            RemoveAndDispose(ref this.normalVertexBuffer);

            int bufferGranularity = ComputeRequiredBufferGranularity(vertexDatagramCount);
            this.vertexData = new VertexPositionNormal[bufferGranularity];
            this.vertexBuffer = ToDispose(SharpDX.Toolkit.Graphics.Buffer.New<VertexPositionNormal>(GetGraphicsDevice(), bufferGranularity, bufferFlags: BufferFlags.VertexBuffer));
            this.normalVertexBuffer = ToDispose(SharpDX.Toolkit.Graphics.Buffer.New<VertexPositionNormal>(GetGraphicsDevice(), bufferGranularity, bufferFlags: BufferFlags.VertexBuffer));
        }

        if (this.indexBuffer == null ||
           this.indexBuffer.ElementCount < indexDatagramCount)
        {
            // The index buffer is sized independently, since its bound grows with the cell count
            // and not with the vertex count.
            RemoveAndDispose(ref this.indexBuffer);

            int bufferGranularity = ComputeRequiredBufferGranularity(indexDatagramCount);
            this.indexData = new int[bufferGranularity];
            this.indexBuffer = ToDispose(SharpDX.Toolkit.Graphics.Buffer.New<int>(GetGraphicsDevice(), bufferGranularity, bufferFlags: BufferFlags.IndexBuffer));
        }
    }

    /// <summary>
    /// Computes the normal size of a given data structure
    /// </summary>
    /// <param name="requiredCount">required count of instances for a given data type</param>
    /// <returns>optimal instance count</returns>
    private static int ComputeRequiredBufferGranularity(int requiredCount)
    {
        const int PageSize = 4096;
        // Rounds up to a multiple of 4096 with integer division. Example: 5000 gives (4999 / 4096
        // + 1) * 4096 = 8192, and 4096 stays 4096. A count of 0 gives 4096, because -1 / 4096
        // truncates to 0.
        int bufferGranularity = ((requiredCount - 1) / PageSize + 1) * PageSize;
        return bufferGranularity;
    }

    private void WriteNormalLines()
    {
        // Draws the same indexes as the first pass, but reads from the buffer with negated
        // normals.
        this.GetGraphicsDevice().SetVertexBuffer<VertexPositionNormal>(0, this.normalVertexBuffer, 0);
        this.GetGraphicsDevice().SetVertexInputLayout(this.vertexInputLayout);
        this.GetGraphicsDevice().SetIndexBuffer(this.indexBuffer, true, 0);
        this.GetGraphicsDevice().DrawIndexed(PrimitiveType.TriangleList, 3 * this.polygonCount, 0, 0);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool CheckFromIndex(ref VertexPositionNormal vertex)
    {
        // Only a negative depth counts as valid. This rejects the zero positions assigned to
        // pixels without depth.
        return vertex.Position.Z < 0.0f;
    }
}
