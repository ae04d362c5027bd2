/*
 * Reads and writes an OrgUnitDescriptor as binary record 142, holding a packed version number, the
 * name, the org unit code and the kind, in that order. The reader also accepts shorter records:
 * before each trailing field it checks the stream position against the record end.
 */
using System;
using System.IO;
using Gallabex.BaseDataTypes;

internal static class OrgUnitSerialization
{
    public static void WriteOrgUnit(this BinaryWriter w, OrgUnitDescriptor s)
    {
        BinaryRecordExtensions.WriteRecord(w, 142, o =>
        {
            BinaryExtensions3.WriteInt32Value(o, s.GetVersion().ToVersionNumber());
            BinaryExtensions3.WriteNullableString(o, s.Name);
            BinaryExtensions3.WriteNullableString(o, (string)s.GetOrgUnitCode());
            BinaryExtensions3.WriteNullable(o, s.GetOrgUnitKind(), (w2, r1) => BinaryExtensions3.WriteInt32Value(w2, r1));
        });
    }

    public static void ReadOrgUnit(this BinaryReader r, OrgUnitDescriptor s)
    {
        BinaryRecordExtensions.ReadRecord(r, (short)142, (g, len) =>
        {
            s.SetVersion(g.ReadInt32().ToVersion());
            s.Name = BinaryExtensions3.ReadNullableString(g);
            // Cleared first, so a record without a code, or with an invalid one, leaves no earlier
            // code behind on the descriptor.
            s.SetOrgUnitCode(null);
            if (g.BaseStream.Position < len.GetEnd())
            {
                var code = BinaryExtensions3.ReadNullableString(g);
                if (code != null)
                {
                    if (OrgUnitCode.IsValid(code))
                    {
                        s.SetOrgUnitCode(new OrgUnitCode(code));
                    }
                }
            }
            OrgUnitKind? kind = null;
            if (g.BaseStream.Position < len.GetEnd())
            {
                kind = BinaryExtensions3.ReadNullable(g, g1 => BinaryExtensions3.ReadEnumInt32<OrgUnitKind>(g1, false));
            }
            s.SetOrgUnitKind(kind);
        });
    }

    public static OrgUnitDescriptor ReadNewOrgUnit(this BinaryReader r)
    {
        var o = new OrgUnitDescriptor();
        r.ReadOrgUnit(o);
        return o;
    }

    /// <summary>
    /// Packs the version into one int; for example 2.3.45 becomes 20000000 + 30000 + 45 = 20030045,
    /// and null becomes -1.
    /// </summary>
    private static int ToVersionNumber(this Version v)
    {
        if (v == null)
        {
            return -1;
        }
        return v.Major * 10000000 + v.Minor * 10000 + v.Build;
    }

    /// <summary>
    /// Inverse of ToVersionNumber: 20030045 splits into 2, 3 and 45, and any negative number means
    /// no version.
    /// </summary>
    private static Version ToVersion(this int v)
    {
        if (v < 0)
        {
            return null;
        }
        return new Version(v / 10000000, (v % 10000000) / 10000, v % 10000);
    }
}
