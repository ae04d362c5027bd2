/// <summary>
/// Pairs a byte array with a boolean flag; as a struct, setters on a copy leave the original
/// unchanged, though the array is shared.
/// </summary>
internal struct BinaryPayload
{
    private byte[] _payloadBytes;
    private bool _isFlagged;

    public byte[] GetPayloadBytes()
    {
        return _payloadBytes;
    }

    public void SetPayloadBytes(byte[] payloadBytes)
    {
        _payloadBytes = payloadBytes;
    }

    public bool GetIsFlagged()
    {
        return _isFlagged;
    }

    public void SetIsFlagged(bool isFlagged)
    {
        _isFlagged = isFlagged;
    }
}
