using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

public sealed class PersonPhoto
{
    private BitmapSource _photo;
    private string _notes;
    private Gallabex.BaseDataTypes.PersonIdentity _identity;

    public BitmapSource GetPhoto() { return this._photo; }
    public void SetPhoto(BitmapSource value) { this._photo = value; }
    public string GetNotes() { return this._notes; }
    public void SetNotes(string value) { this._notes = value; }
    public Gallabex.BaseDataTypes.PersonIdentity GetIdentity() { return this._identity; }
    public void SetIdentity(Gallabex.BaseDataTypes.PersonIdentity value) { this._identity = value; }

    /// <summary>
    /// Stores a normalized version of a plain string. Trailing blank lines are
    /// dropped, and each remaining line is padded with leading and trailing spaces.
    /// </summary>
    public void SetFormattedNotes(string value)
    {
        // Null or whitespace-only notes are stored as given, without indenting.
        if (!string.IsNullOrWhiteSpace(value))
        {
            // Converting CRLF first keeps '\r' from being left at the end of each split line.
            value = value.Replace("\r\n", "\n");

            string[] lines = value.Split('\n');
            // Count can't reach zero here, because the text has at least one non-blank line.
            int count = lines.Length;
            while (count > 0 && string.IsNullOrWhiteSpace(lines[count - 1])) count--;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < count; i++)
            {
                sb.Append("    ");
                sb.Append(lines[i]);
                // AppendLine ends every kept line with Environment.NewLine, so "a\n\n" becomes "
                // a   " plus a newline.
                sb.AppendLine("   ");
            }
            value = sb.ToString();
        }
        SetNotes(value);
    }

    /// <summary>
    /// Decodes image bytes into the photo. Passing null or empty bytes clears the photo.
    /// </summary>
    public void SetPhotoFromBytes(byte[] value)
    {
        if (value == null || value.Length == 0) { SetPhoto(null); return; }
        using (var stream = new MemoryStream(value, writable: false))
        {
            SetPhotoFromStream(stream);
        }
    }

    public void SetPhotoFromStream(Stream value)
    {
        if (value == null) { SetPhoto(null); return; }

        BitmapImage bmp = new BitmapImage();
        // StreamSource only takes effect when set between BeginInit and EndInit.
        bmp.BeginInit();
        bmp.StreamSource = value;
        bmp.EndInit();
        SetPhoto(ImageExtensions.ToFrozen(bmp));
    }
}
