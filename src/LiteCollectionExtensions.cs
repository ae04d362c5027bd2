using System;
using System.Linq.Expressions;
using LiteDB;

/// <summary>
/// The LiteDB 3 form of DeleteMany that the stores call.
/// </summary>
internal static class LiteCollectionExtensions
{
    public static int Delete<T>(this LiteCollection<T> collection, Expression<Func<T, bool>> predicate)
    {
        return collection.DeleteMany(predicate);
    }
}
