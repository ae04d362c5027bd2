/*
 * Holds DiscomfortArea values in insertion order in a linked list and converts them to and from
 * text joined by the invariant culture's list separator. Add skips values already present, so
 * values added through it appear only once. TryParse splits text on that separator and parses each
 * part, ignoring case, as the enum. As a result, ToString output can be parsed back into an equal
 * list.
 */
using System.Linq;

public sealed class DiscomfortAreaCollection
    : System.Collections.Generic.ICollection<Gallabex.BaseDataTypes.DiscomfortArea>
    , System.Collections.Generic.IEnumerable<Gallabex.BaseDataTypes.DiscomfortArea>
    , System.Collections.IEnumerable
    , System.Collections.Generic.IReadOnlyCollection<Gallabex.BaseDataTypes.DiscomfortArea>
{
    public int Count { get { return items.Count; } }
    public bool IsReadOnly { get { return (false); } }
    /// <summary>
    /// Contains scans the whole list, so each Add costs time linear in Count, and adding a value
    /// already present does nothing.
    /// </summary>
    public void Add(Gallabex.BaseDataTypes.DiscomfortArea key) { if (!items.Contains(key)) items.AddLast(key); }
    public void Clear() { items.Clear(); }
    public bool Contains(Gallabex.BaseDataTypes.DiscomfortArea key) { return items.Contains(key); }
    public void CopyTo(Gallabex.BaseDataTypes.DiscomfortArea[] array, int index) { items.CopyTo(array, index); }
    public void CopyInto(DiscomfortAreaCollection target)
    {
        target.Clear();
        AsyncEnumerableExtensions.AddEach((target), (this));
    }
    public System.Collections.Generic.IEnumerator<Gallabex.BaseDataTypes.DiscomfortArea> GetEnumerator() { return items.GetEnumerator(); }
    public bool Remove(Gallabex.BaseDataTypes.DiscomfortArea key) { return items.Remove(key); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    public override string ToString()
    {
        var cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
        // The invariant list separator is a comma, so two entries produce their two names joined
        // by a comma.
        return string.Join(cultureInfo.TextInfo.ListSeparator, items.Select(entry => entry.ToString()));
    }
    private readonly System.Collections.Generic.LinkedList<Gallabex.BaseDataTypes.DiscomfortArea> items = new System.Collections.Generic.LinkedList<Gallabex.BaseDataTypes.DiscomfortArea>();
    public static bool TryParse(string s, out DiscomfortAreaCollection s1)
    {
        // Null input yields a null collection and still reports success.
        if (s == null)
        {
            s1 = null;
            return true;
        }

        var success = true;
        s1 = new DiscomfortAreaCollection();
        var cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
        // Empty parts are dropped, so an empty string or a string of only separators yields an
        // empty collection and true.
        foreach (var part in s.Split(new string[]{cultureInfo.TextInfo.ListSeparator}, System.StringSplitOptions.RemoveEmptyEntries))
        {
            Gallabex.BaseDataTypes.DiscomfortArea key;
            if (System.Enum.TryParse<Gallabex.BaseDataTypes.DiscomfortArea>(part, true, out key))
            {
                s1.Add(key);
                continue;
            }
            // A part that does not parse only marks the result false; the loop goes on, and the
            // collection keeps every part that did parse.
            success = false;
        }
        return success;
    }
}
