using System.IO;
using Gallabex.CapturedData;

/// <summary>
/// Stores a body model descriptor as its model id (Int32). Reading gives back the shared instance
/// from BodyModelDefinitions, so a descriptor read compares equal by reference.
/// </summary>
internal static class HeaderCodec
{
    public static void WriteDescriptor(BinaryWriter writer, BodyModelDescriptor descriptor)
    {
        BinaryExtensions3.WriteInt32Value<BodyModelId>(writer, descriptor.GetModelId());
    }

    /// <summary>
    /// With validate set, an id that BodyModelId does not define throws InvalidDataException.
    /// </summary>
    public static BodyModelDescriptor ReadDescriptor(BinaryReader reader, bool validate)
    {
        BodyModelId id = BinaryExtensions3.ReadEnumInt32<BodyModelId>(reader, validate);
        return BodyModelDefinitions.GetDescriptor(id, false);
    }
}
