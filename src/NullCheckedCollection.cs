/*
 * A Collection<T> whose constructor flag decides null handling: with rejectNull true, adding or
 * replacing an item with null throws ArgumentNullException before the list changes; by default
 * nulls are stored like any other item.
 */
using System;
using System.Collections.ObjectModel;

internal sealed class NullCheckedCollection<T> : Collection<T>
{
    private readonly bool mRejectNull;

    public NullCheckedCollection(bool rejectNull = false)
    {
        mRejectNull = rejectNull;
    }

    protected override void InsertItem(int index, T item)
    {
        if (mRejectNull && item == null)
        {
            throw new ArgumentNullException(StringTable.Resolve(1922791179));
        }
        base.InsertItem(index, item);
    }

    protected override void SetItem(int index, T item)
    {
        if (mRejectNull && item == null)
        {
            throw new ArgumentNullException(StringTable.Resolve(1922791168));
        }
        base.SetItem(index, item);
    }
}
