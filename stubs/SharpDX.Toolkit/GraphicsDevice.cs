// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System.Collections.Generic;
using SharpDX.Direct3D;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// A graphics device with no GPU behind it. It keeps the viewport, the bound vertex buffers and
    /// the current effect, and counts draws; the last draw's primitive count is kept too. Clears and
    /// the other state it is given (targets, blend, depth-stencil and rasterizer states, layout,
    /// index buffer) are not kept: there are no pixels, and nothing reads them back.
    /// </summary>
    public class GraphicsDevice : Component
    {
        private readonly Dictionary<int, Buffer> vertexBuffers = new Dictionary<int, Buffer>();

        private GraphicsDevice(GraphicsAdapter adapter)
        {
            Adapter = adapter;
            BlendStates = new BlendStateCollection();
            DepthStencilStates = new DepthStencilStateCollection();
            RasterizerStates = new RasterizerStateCollection();
            SamplerStates = new SamplerStateCollection();
        }

        public static GraphicsDevice New(Direct3D11.DeviceCreationFlags flags, params FeatureLevel[] featureLevels)
        {
            return new GraphicsDevice(GraphicsAdapter.Current);
        }

        public GraphicsAdapter Adapter { get; }

        /// <summary>
        /// Always <see cref="GraphicsDeviceStatus.Normal"/>: there is no hardware to lose.
        /// </summary>
        public GraphicsDeviceStatus GraphicsDeviceStatus
        {
            get { return GraphicsDeviceStatus.Normal; }
        }

        public GraphicsPresenter Presenter { get; set; }

        /// <summary>
        /// The presenter's back buffer; null without a presenter.
        /// </summary>
        public RenderTarget2D BackBuffer
        {
            get { return Presenter?.BackBuffer; }
        }

        /// <summary>
        /// The presenter's depth buffer; null without a presenter.
        /// </summary>
        public Texture2D DepthStencilBuffer
        {
            get { return Presenter?.DepthStencilBuffer; }
        }

        public BlendStateCollection BlendStates { get; }

        public DepthStencilStateCollection DepthStencilStates { get; }

        public RasterizerStateCollection RasterizerStates { get; }

        public SamplerStateCollection SamplerStates { get; }

        public ViewportF Viewport { get; private set; }

        /// <summary>
        /// The bound vertex buffers by slot.
        /// </summary>
        public IReadOnlyDictionary<int, Buffer> VertexBuffers
        {
            get { return vertexBuffers; }
        }

        /// <summary>
        /// The effect whose pass was applied last.
        /// </summary>
        public Effect CurrentEffect { get; internal set; }

        public int DrawCount { get; private set; }

        public int LastPrimitiveCount { get; private set; }

        /// <summary>
        /// Unbinds the viewport, the vertex buffers and the effect. The counts stay.
        /// </summary>
        public void ClearState()
        {
            Viewport = default(ViewportF);
            vertexBuffers.Clear();
            CurrentEffect = null;
        }

        public void SetRenderTargets(Texture2D depthStencilBuffer, params RenderTarget2D[] renderTargets)
        {
        }

        public void SetViewport(float x, float y, float width, float height)
        {
            Viewport = new ViewportF(x, y, width, height);
        }

        public void Clear(Color4 color)
        {
        }

        public void Clear(ClearOptions options, Color4 color, float depth, int stencil)
        {
        }

        public void SetBlendState(BlendState blendState)
        {
        }

        public void SetDepthStencilState(DepthStencilState depthStencilState, int stencilReference = 0)
        {
        }

        public void SetRasterizerState(RasterizerState rasterizerState)
        {
        }

        public void SetVertexInputLayout(VertexInputLayout inputLayout)
        {
        }

        public void SetVertexBuffer<T>(int slot, Buffer<T> vertexBuffer, int vertexIndex) where T : struct
        {
            vertexBuffers[slot] = vertexBuffer;
        }

        public void SetIndexBuffer(Buffer indexBuffer, bool is32Bit, int offset)
        {
        }

        public void Draw(PrimitiveType primitiveType, int vertexCount, int startVertexLocation)
        {
            CountDraw(primitiveType, vertexCount);
        }

        public void DrawIndexed(PrimitiveType primitiveType, int indexCount, int startIndexLocation, int baseVertexLocation)
        {
            CountDraw(primitiveType, indexCount);
        }

        /// <summary>
        /// Shows the back buffer through the presenter.
        /// </summary>
        public void Present()
        {
            Presenter?.Present();
        }

        /// <summary>
        /// Does nothing: textures keep no pixels here.
        /// </summary>
        public void Copy(Texture2D source, int sourceSubresource, Texture2D destination, int destinationSubresource, int dstX, int dstY, int dstZ)
        {
        }

        /// <summary>
        /// There is no Direct3D device behind the stand-in, so this gives null.
        /// </summary>
        public static explicit operator Direct3D11.Device(GraphicsDevice device)
        {
            return null;
        }

        /// <summary>
        /// There is no Direct3D device behind the stand-in, so this gives null.
        /// </summary>
        public static explicit operator Direct3D11.DeviceContext(GraphicsDevice device)
        {
            return null;
        }

        private void CountDraw(PrimitiveType primitiveType, int vertexCount)
        {
            DrawCount++;
            switch (primitiveType)
            {
                case PrimitiveType.LineList:
                    LastPrimitiveCount = vertexCount / 2;
                    break;
                case PrimitiveType.TriangleList:
                    LastPrimitiveCount = vertexCount / 3;
                    break;
                default:
                    LastPrimitiveCount = vertexCount;
                    break;
            }
        }
    }
}
