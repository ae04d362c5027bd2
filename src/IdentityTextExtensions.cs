using Gallabex.BaseDataTypes;
using System;
using System.Globalization;

// Key helpers for person and scan identities.
internal static class IdentityTextExtensions
{
    // Return null if the subordinate field is null, so the value switch can interpret
    // them correctly.
    public static string ToSearchKey(this PersonIdentity V)
    {
        if (V == null)
            return null;

        string rv = V.ToString();
        // The default kind keeps the plain text. Every other kind is hashed.
        if (V.Kind == default(PersonIdentityKind))
            return rv;

        // Trimming and lowercasing make " Bob" and "bob" give the same hash. A null text is hashed
        // as an empty string.
        rv = rv != null ? rv.Trim().ToLowerInvariant() : string.Empty;
        rv = BitConverter.ToString(CryptoUtils.ComputeSha1(rv)).Replace("-", "").ToLowerInvariant();

        return rv;
    }

    // Return null if there is no ID
    public static string GetScanKey(this ScanIdentity V)
    {
        if (V == null)
            return null;

        // A null person key concatenates as empty, which leaves only the timestamp.
        return BuildRecordKey(V.PersonIdentity, V.CapturedAt);
    }

    // Compose a key which references the specific stored data, rather than just refreshing any possible copy in storage.
    public static string BuildRecordKey(PersonIdentity PI, DateTimeOffset DateTime)
    {
        string str = PI.ToSearchKey();

        return BuildRecordKey(str, DateTime);
    }

    public static string BuildRecordKey(string B, DateTimeOffset DateTime)
    {
        string str = B;

        // Converted to UTC, so the same instant taken at +02:00 or at UTC gives the same key.
        return BuildRecordKey(str, DateTime.UtcDateTime);
    }

    public static string BuildRecordKey(string B, DateTime DateTime)
    {
        string str = B;
        return str + DateTime.ToString( "O", CultureInfo.InvariantCulture );
    }

    // The key is the first 32 characters of the ID.
    public static string TruncateToKey(string ID)
    {
        if (string.IsNullOrEmpty(ID))
            return null;

        // ID must hold at least 32 characters.
        return ID.Substring(0, 32);
    }

    // Recover the DateTime fro an encoded string.
    public static DateTime ParseTimestamp(string ID)
    {
        if (string.IsNullOrEmpty(ID))
            return DateTime.MinValue;

        // Expects digits laid out as yyyyMMddHHmmss from position 32. A non-digit makes int.Parse
        // throw FormatException, and out-of-range values make the DateTime constructor throw.
        int year = SubTime(ID, 32, 4);
        int month = SubTime(ID, 36, 2);
        int day = SubTime(ID, 38, 2);
        int hour = SubTime(ID, 40, 2);
        int minute = SubTime(ID, 42, 2);
        int second = SubTime(ID, 44, 2);

        DateTime dateTime = new DateTime( year, month, day, hour, minute, second, DateTimeKind.Utc );

        return dateTime;
    }

        static int SubTime(string ID, int pos, int len)
    {
        return int.Parse( ID.Substring( pos, len ), NumberStyles.Integer, CultureInfo.InvariantCulture );

    }
}
