using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal sealed class PointCloudRenderer : RenderComponent
{
    private readonly SharpDX.Color color;

    private readonly float alpha;

    private ICameraView camera;

    private SharpDX.Toolkit.Graphics.BasicEffect effect;

    private SharpDX.Toolkit.Graphics.Buffer<PositionVertex> vertexBuffer;

    private int drawCount;

    private SharpDX.Toolkit.Graphics.VertexInputLayout inputLayout;

    private Vector32[] points;

    private PositionVertex[] vertices;

    private int pointCount;

    public PointCloudRenderer(SharpDX.IServiceRegistry services, SharpDX.Color color, float alpha)
        : base(services)
    {
        this.color = color;
        this.alpha = alpha;
        base.Enabled = true;
        base.Visible = true;
    }

    public void UpdateVertices(ParticleFrame frame)
    {
        if (frame == null)
        {
            // A null frame leaves drawCount at zero, so Draw2 draws nothing.
            this.pointCount = 0;
            if (this.points == null)
            {
                this.points = new Vector32[0];
            }
            if (this.vertices == null)
            {
                this.vertices = new PositionVertex[0];
            }
        }
        else
        {
            // Arrays only grow, sized to the frame area. CopyPoints returns how many entries it
            // filled.
            if (this.points == null || this.points.Length < frame.GetSize().Area())
            {
                this.points = new Vector32[frame.GetSize().Area()];
            }
            if (this.vertices == null || this.vertices.Length < frame.GetSize().Area())
            {
                this.vertices = new PositionVertex[frame.GetSize().Area()];
            }
            this.pointCount = frame.CopyPoints(this.points);
            for (int i = 0; i < this.pointCount; i++)
            {
                this.vertices[i] = new PositionVertex(VectorExtensions.ToVector3(this.points[i]));
            }
        }
        // Grow by doubling from the current capacity, so the buffer never shrinks. For example,
        // 8192 elements and 20000 points go to 16384 and then 32768.
        int num = this.vertexBuffer.ElementCount;
        while (num < this.pointCount)
        {
            num *= 2;
        }
        if (num != this.vertexBuffer.ElementCount)
        {
            // Take the old buffer off the dispose list before replacing it, so it is freed now and
            // not released twice later.
            base.RemoveAndDispose(ref this.vertexBuffer);
            this.vertexBuffer = base.ToDispose<SharpDX.Toolkit.Graphics.Buffer<PositionVertex>>(SharpDX.Toolkit.Graphics.Buffer.New<PositionVertex>(this.GetGraphicsDevice(), num, SharpDX.Toolkit.Graphics.BufferFlags.VertexBuffer, SharpDX.Direct3D11.ResourceUsage.Default));
        }
        if (this.pointCount != 0)
        {
            // Discard replaces the whole contents. Only the first pointCount elements are
            // uploaded; the rest of the buffer is ignored because drawCount limits the draw.
            this.vertexBuffer.SetData(this.vertices, 0, this.pointCount, 0, SharpDX.Toolkit.Graphics.SetDataOptions.Discard);
        }
        this.drawCount = this.pointCount;
    }

    public override void Initialize()
    {
        base.Initialize();
        this.camera = ServiceProviderExtensions.ResolveRequiredService<ICameraView>(this.GetServices());
        this.effect = base.ToDispose<SharpDX.Toolkit.Graphics.BasicEffect>(new SharpDX.Toolkit.Graphics.BasicEffect(this.GetGraphicsDevice()));
        // Lighting and vertex colour are off, so every point gets DiffuseColor at Alpha.
        // AlphaBlend in Draw2 makes the alpha visible.
        this.effect.LightingEnabled = false;
        this.effect.DiffuseColor = this.color.ToVector4();
        this.effect.VertexColorEnabled = false;
        this.effect.Alpha = this.alpha;
        this.vertexBuffer = base.ToDispose<SharpDX.Toolkit.Graphics.Buffer<PositionVertex>>(SharpDX.Toolkit.Graphics.Buffer.New<PositionVertex>(this.GetGraphicsDevice(), 8192, SharpDX.Toolkit.Graphics.BufferFlags.VertexBuffer, SharpDX.Direct3D11.ResourceUsage.Default));
        this.inputLayout = SharpDX.Toolkit.Graphics.VertexInputLayout.FromBuffer<PositionVertex>(0, this.vertexBuffer);
    }

    public override void Update()
    {
        EffectHelpers.ApplyCamera(this.effect, this.camera);
    }

    public override void Draw2()
    {
        if (this.drawCount > 0)
        {
            this.GetGraphicsDevice().SetDepthStencilState(this.GetGraphicsDevice().DepthStencilStates.Default);
            this.GetGraphicsDevice().SetBlendState(this.GetGraphicsDevice().BlendStates.AlphaBlend);
            EffectHelpers.UseCullFront(this.GetGraphicsDevice(), this.camera.Mirror);
            EffectHelpers.ApplyEachPass(() =>
            {
                this.GetGraphicsDevice().SetVertexBuffer(0, this.vertexBuffer, 0);
                this.GetGraphicsDevice().SetVertexInputLayout(this.inputLayout);
                this.GetGraphicsDevice().Draw(SharpDX.Toolkit.Graphics.PrimitiveType.PointList, this.drawCount, 0);
            }, this.effect);
        }
    }
}

internal sealed class ProgressTracker
{
    private readonly Action<double, string> progressCallback;

    private readonly Stream stream;

    /// <summary>
    /// Started in the constructor, so the rate is the average since construction.
    /// </summary>
    private readonly Stopwatch stopwatch;

    public ProgressTracker(Action<double, string> progress, Stream stream)
    {
        this.progressCallback = progress;
        this.stream = stream;
        this.stopwatch = Stopwatch.StartNew();
    }

    public void WaitWithProgress(Task task, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (this.progressCallback != null)
        {
            while (!task.Wait(50, cancellationToken))
            {
                this.ReportProgress();
            }
        }
        else
        {
            task.Wait(cancellationToken);
        }
        // A cancel during the wait throws instead of sending a final report.
        cancellationToken.ThrowIfCancellationRequested();
        this.ReportProgress();
    }

    public async Task WaitWithProgressAsync(Task task, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (this.progressCallback != null)
        {
            // Report once before the first wait. If the token is cancelled, the delay finishes
            // cancelled and the next pass throws.
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                this.ReportProgress();
            }
            while (await Task.WhenAny(task, Task.Delay(50, cancellationToken)).ConfigureAwait(continueOnCapturedContext: false) != task);
        }
        else
        {
            // Without a callback the token is only checked once the task ends.
            await task.ConfigureAwait(continueOnCapturedContext: false);
        }
        cancellationToken.ThrowIfCancellationRequested();
        this.ReportProgress();
    }

    public void ReportProgress()
    {
        try
        {
            // A closed stream can neither read nor write, so skip it quietly.
            if (!this.stream.CanRead && !this.stream.CanWrite)
            {
                return;
            }
            long length = this.stream.Length;
            long position = this.stream.Position;
            // Max(length, 1) avoids dividing by zero on an empty stream. Min caps the value when
            // position runs past length. For example, 50 of 200 bytes gives 25.
            double percent = Math.Min(100.0, 100.0 * (double)position / (double)Math.Max(length, 1L));
            string rate = FormatTransferRate(position, this.stopwatch.Elapsed.TotalSeconds);
            this.progressCallback?.Invoke(percent, rate);
        }
        catch (IOException)
        {
        }
        catch (NotSupportedException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private static string FormatTransferRate(long bytes, double seconds)
    {
        // Under 0.1 s the rate is too unstable to show, so it is left empty.
        if (seconds <= 0.1)
        {
            return string.Empty;
        }
        int bytesPerSecond = (int)(bytes / seconds);
        // From 10 MiB/s the value is whole MiB, using integer division, so 15,000,000 B/s shows
        // 14. Between 1 and 10 MiB/s it keeps a fraction. KiB works the same way.
        if (bytesPerSecond >= 10485760)
        {
            return string.Format(StringTable.Resolve(1922797282), bytesPerSecond / 1048576);
        }
        if (bytesPerSecond >= 1048576)
        {
            return string.Format(StringTable.Resolve(1922797265), bytesPerSecond / 1048576.0);
        }
        if (bytesPerSecond >= 10240)
        {
            return string.Format(StringTable.Resolve(1922797884), bytesPerSecond / 1024);
        }
        if (bytesPerSecond >= 1024)
        {
            return string.Format(StringTable.Resolve(1922797867), bytesPerSecond / 1024.0);
        }
        return string.Format(StringTable.Resolve(1922797846), bytesPerSecond);
    }
}
