// Stand-in for MigraDoc's rendering, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System;
using System.Collections.Generic;
using MigraDoc.DocumentObjectModel.Shapes;
using PdfSharp.Drawing;

namespace MigraDoc.Rendering
{
    /// <summary>
    /// Base of the renderers of custom shapes. A shape is formatted by one renderer, made without
    /// render info, and rendered by a second one, made with the render info the first one filled.
    /// </summary>
    public abstract class CustomShapeRenderer
    {
        private static readonly List<Func<XGraphics, CustomShape, RenderInfo, FieldInfos, CustomShapeRenderer>> providers =
            new List<Func<XGraphics, CustomShape, RenderInfo, FieldInfos, CustomShapeRenderer>>();

        protected XGraphics gfx;
        protected Shape shape;
        protected RenderInfo renderInfo;
        protected LineFormatRenderer lineFormatRenderer = new LineFormatRenderer();

        protected CustomShapeRenderer(XGraphics gfx, CustomShape shape, FieldInfos fieldInfos)
        {
            this.gfx = gfx;
            this.shape = shape;
        }

        protected CustomShapeRenderer(XGraphics gfx, RenderInfo renderInfo, FieldInfos fieldInfos)
        {
            this.gfx = gfx;
            this.renderInfo = renderInfo;
            shape = (Shape)renderInfo.DocumentObject;
        }

        /// <summary>
        /// The shape's size including its outline.
        /// </summary>
        protected virtual XUnit ShapeWidth => XUnit.FromPoint(shape.Width.Point) + lineFormatRenderer.GetWidth();

        protected virtual XUnit ShapeHeight => XUnit.FromPoint(shape.Height.Point) + lineFormatRenderer.GetWidth();

        /// <summary>
        /// Adds a factory for custom shape renderers; it returns null for shapes it does not draw.
        /// The first factory that returns a renderer is used.
        /// </summary>
        public static void RegisterCustomRendererProvider(Func<XGraphics, CustomShape, RenderInfo, FieldInfos, CustomShapeRenderer> provider)
        {
            providers.Add(provider);
        }

        internal static CustomShapeRenderer Create(XGraphics gfx, CustomShape shape, RenderInfo renderInfo, FieldInfos fieldInfos)
        {
            foreach (var provider in providers)
            {
                var result = provider(gfx, shape, renderInfo, fieldInfos);
                if (result != null)
                    return result;
            }
            return null;
        }

        internal RenderInfo RenderInfo => renderInfo;

        /// <summary>
        /// Gives the shape its size at the start of the area.
        /// </summary>
        public virtual void Format(Area area, FormatInfo previousFormatInfo)
        {
            renderInfo.LayoutInfo.ContentArea = new Area(area.X.Point, area.Y.Point, ShapeWidth.Point, ShapeHeight.Point);
        }

        public abstract void Render();

        /// <summary>
        /// Shapes here have no fill format, so there is no filling to draw.
        /// </summary>
        protected void RenderFilling()
        {
        }

        /// <summary>
        /// Shapes here have no line format, so there is no outline to draw.
        /// </summary>
        protected void RenderLine()
        {
        }
    }
}
