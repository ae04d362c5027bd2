/*
 * Holds a picture's file name, its optional width, height and aspect-ratio lock, and its format.
 * The static constructor registers a provider with CustomShapeRenderer so these shapes are drawn
 * by SvgShapeRenderer. It runs before the first instance is created or a static member is used.
 */
using PdfSharp.Drawing;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;

sealed class PictureShape : CustomShape
{
    // ------------------------------------------------------------------------------------------------
    static PictureShape()
    {
        CustomShapeRenderer.RegisterCustomRendererProvider((g, s, ri, fi) =>
        {
            var pi = s as PictureShape;
            // Any other shape gets null, leaving it to other providers.
            if (pi == null) return null;
            // A null ri selects the SvgShapeRenderer overload without that argument.
            return ri == null ? new SvgShapeRenderer(g, pi, fi) : new SvgShapeRenderer(g, pi, ri, fi);
        });
    }

    // ------------------------------------------------------------------------------------------------
    public PictureShape(string fileName)
    {
        this.fileName = fileName;
    }

    // ------------------------------------------------------------------------------------------------
    public string GetFileName() { return fileName; }
    public double? GetWidth() { return width; }
    public void SetWidth(double? v) { width = v; }
    public double? GetHeight() { return height; }
    public void SetHeight(double? v) { height = v; }
    public bool? GetLockAspectRatio() { return lockAspectRatio; }
    public void SetLockAspectRatio(bool? v) { lockAspectRatio = v; }

    // ------------------------------------------------------------------------------------------------
    public PictureFormat GetPictureFormat() { if (pictureFormat == null) pictureFormat = new PictureFormat(this); return pictureFormat; }
    public void SetPictureFormat(PictureFormat pf) { SetParent(pf); pictureFormat = pf; }

    // ------------------------------------------------------------------------------------------------
    string fileName;
    double? width;
    double? height;
    bool? lockAspectRatio;
    /// <summary>
    /// Created on the first GetPictureFormat call with this shape as its owner, unless
    /// SetPictureFormat supplied one.
    /// </summary>
    PictureFormat pictureFormat;
}
