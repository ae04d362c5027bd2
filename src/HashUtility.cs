/// <summary>
/// FNV-1a over UTF-16 chars: null gives 0, empty gives the offset basis, and multiplication wraps
/// in unchecked context.
/// </summary>
internal sealed class HashUtility {

    internal static uint ComputeFnv1aHash(
        string text) {

        uint hash;

        hash = 0;

        if (text != null) {
            hash = 2166136261;

            for (int index = 0;
                index < text.Length;
                index++) {
                hash = (text[index] ^ hash) * 16777619;
            }
        }

        return hash;
    }
}
