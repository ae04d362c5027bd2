using System.IO;
using System.Linq;
using Gallabex.BaseDataTypes;

/// <summary>
/// Writes and reads the subject of a record (the content of block 144). ReadRecordInto reads the
/// fields in the order WriteRecord writes them.
/// </summary>
internal static class PersonProfileSerializer
{
    public static void WriteRecord(BinaryWriter writer, PersonProfile profile)
    {
        BinaryExtensions3.WriteNullableString(writer, profile.GetIdentity()?.ToString());
        BinaryExtensions3.WriteInt32Value(writer, profile.GetGender());
        BinaryExtensions3.WriteNullable<int>(writer, profile.GetAge(), (w, value) => w.Write(value));
        BinaryExtensions3.WriteNullable<double>(writer, profile.GetHeight(), (w, value) => w.Write(value));
        BinaryExtensions3.WriteNullable<double>(writer, profile.GetWeight(), (w, value) => w.Write(value));
        BinaryExtensions3.WriteNullable<Language>(writer, profile.GetLanguage(), (w, value) => BinaryExtensions3.WriteInt32Value(w, value));

        Language[] languages = profile.GetLanguages().ToArray();
        writer.Write(languages.Length);
        foreach (Language language in languages)
        {
            BinaryExtensions3.WriteInt32Value(writer, language);
        }

        BinaryExtensions3.WriteInt32Value(writer, profile.GetDominantSide());
        BinaryExtensions3.WriteNullable<bool>(writer, profile.GetHasFalls(), (w, value) => w.Write(value));

        DiscomfortArea[] areas = profile.GetMeasurements().ToArray();
        writer.Write(areas.Length);
        foreach (DiscomfortArea area in areas)
        {
            BinaryExtensions3.WriteInt32Value(writer, area);
        }
    }

    /// <summary>
    /// A missing or blank identity is read as null.
    /// </summary>
    public static void ReadRecordInto(BinaryReader reader, PersonProfile profile)
    {
        profile.SetIdentity((PersonIdentity)BinaryExtensions3.ReadNullableString(reader));
        profile.SetGender(BinaryExtensions3.ReadEnumInt32<Gender>(reader, false));
        profile.SetAge(BinaryExtensions3.ReadNullable<int>(reader, r => r.ReadInt32()));
        profile.SetHeight(BinaryExtensions3.ReadNullable<double>(reader, r => r.ReadDouble()));
        profile.SetWeight(BinaryExtensions3.ReadNullable<double>(reader, r => r.ReadDouble()));
        profile.SetLanguage(BinaryExtensions3.ReadNullable<Language>(reader, r => BinaryExtensions3.ReadEnumInt32<Language>(r, false)));

        Language[] languages = new Language[reader.ReadInt32()];
        for (int i = 0; i < languages.Length; i++)
        {
            languages[i] = BinaryExtensions3.ReadEnumInt32<Language>(reader, false);
        }
        profile.SetLanguages(languages);

        profile.SetDominantSide(BinaryExtensions3.ReadEnumInt32<DominantSide>(reader, false));
        profile.SetHasFalls(BinaryExtensions3.ReadNullable<bool>(reader, r => r.ReadBoolean()));

        DiscomfortArea[] areas = new DiscomfortArea[reader.ReadInt32()];
        for (int i = 0; i < areas.Length; i++)
        {
            areas[i] = BinaryExtensions3.ReadEnumInt32<DiscomfortArea>(reader, false);
        }
        profile.SetMeasurements(areas);
    }
}
