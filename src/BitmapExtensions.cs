/*
 * Hands a caller-held WriteableBitmap back to an IBitmapSurface through SetBitmap and clears the
 * caller's reference, optionally replacing it with a newly created bitmap of a given size.
 */
using System.Windows.Media.Imaging;

public static class BitmapExtensions
{
	public static void ReleaseBitmap(this IBitmapSurface surface, ref WriteableBitmap bitmap)
	{
		if (bitmap != null)
		{
			surface.SetBitmap(bitmap);
			bitmap = null;
		}
	}

	public static void ResetBitmap(this IBitmapSurface surface, ref WriteableBitmap writeableBitmap, int width, int height)
	{
		if (writeableBitmap != null)
		{
			surface.SetBitmap(writeableBitmap);
			writeableBitmap = null;
		}
		// Runs even when the reference was already null, so the caller always ends up holding a
		// new bitmap.
		writeableBitmap = surface.CreateBitmap(width, height);
	}
}
