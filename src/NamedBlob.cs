/// <summary>
/// Pairs a name with a byte array, both set once by the constructor. The array is stored and
/// returned by reference.
/// </summary>
internal sealed class NamedBlob
{
    private string blobName;
    private byte[] blobData;
    public NamedBlob(string name, byte[] data) { SetBlobName(name); SetBlobData(data); }
    public string GetBlobName() { return blobName; }
    private void SetBlobName(string value) { blobName = value; }
    public byte[] GetBlobData() { return blobData; }
    private void SetBlobData(byte[] value) { blobData = value; }
}
