/*
 * Writes a StateSnapshot to a binary stream as a sequence of tagged records and reads it back,
 * either into an existing snapshot or into a new one built from the stored header. Record 111
 * carries the source descriptor, records 112 to 116 follow in a fixed order, and record 117
 * appears only when the source's GetDefaultValue is above zero. No array lengths are written, so
 * each read fills the snapshot's existing arrays using their current Length.
 */
using System.IO;

static class SaveDataSerializer
{
    public static void WriteData(this BinaryWriter a, StateSnapshot s)
    {
        BinaryRecordExtensions.WriteRecord(a, 111, w=>HeaderCodec.WriteDescriptor(w,s.GetSource()));
		BinaryRecordExtensions.WriteRecord(a, 112, w=>w.WriteArray(s.GetTrackStates()));
		BinaryRecordExtensions.WriteRecord(a, 113, w=>w.WriteArray(s.GetBlocks()));
		BinaryRecordExtensions.WriteRecord(a, 114, w=>w.WriteArray(s.GetParameters()));
		BinaryRecordExtensions.WriteRecord(a, 115, w=>w.WriteArray(s.GetProgresses()));
		BinaryRecordExtensions.WriteRecord(a, 116, w=>w.WriteArray(s.GetElements()));
		// ReadSections checks the same condition before reading record 117, so any change here
		// must be made there too.
		if(s.GetSource().GetDefaultValue() > 0)
		{
    		BinaryRecordExtensions.WriteRecord(a, 117, w=>w.WriteArray(s.GetExtras()));
		}
    }
    
    public static void ReadInto(this BinaryReader a, StateSnapshot s)
    {
        // The check compares references, so a descriptor that is equal but a different instance
        // still throws.
        BinaryRecordExtensions.ReadRecord(a, 111, r=>{ var header = HeaderCodec.ReadDescriptor(r,true); if((object)header != (object)s.GetSource()) throw new InvalidDataException(string.Format(StringTable.Resolve(1922795908),s.GetSource().GetModelId(),header.GetModelId())); });
        ReadSections(a,s);
    }
	
	public static StateSnapshot ReadData(this BinaryReader a)
	{
		var source = null as BodyModelDescriptor;
		BinaryRecordExtensions.ReadRecord(a, 111, r=>{ source = HeaderCodec.ReadDescriptor(r,true); });
		// The snapshot must exist before ReadSections, because every record is read into arrays it
		// already holds.
		var snapshot = new StateSnapshot(source);
		ReadSections(a,snapshot);
		return snapshot;
	}
    
    /// <summary>
    /// Shared by both read paths; the tags and their order mirror WriteData.
    /// </summary>
    private static void ReadSections(BinaryReader a, StateSnapshot s)
    {
		BinaryRecordExtensions.ReadRecord(a, 112, r=>r.ReadArray(s.GetTrackStates()));
        BinaryRecordExtensions.ReadRecord(a, 113, r=>r.ReadArray(s.GetBlocks()));
		BinaryRecordExtensions.ReadRecord(a, 114, r=>r.ReadArray(s.GetParameters()));
		BinaryRecordExtensions.ReadRecord(a, 115, r=>r.ReadArray(s.GetProgresses()));
		BinaryRecordExtensions.ReadRecord(a, 116, r=>r.ReadArray(s.GetElements()));
		if(s.GetSource().GetDefaultValue() > 0)
		{
			BinaryRecordExtensions.ReadRecord(a, 117, r=>r.ReadArray(s.GetExtras()));
		}
    }
    
    /// <summary>
    /// Each value takes one byte, so a value above 255 would lose its high bits in the cast.
    /// </summary>
    private static void WriteArray(this BinaryWriter a, TrackingState[] s)
    {
        foreach(var item in s)
        {
            a.Write((byte)item);
        }
    }
    
    /// <summary>
    /// Reads exactly s.Length bytes, so the array must already have the length that was written.
    /// </summary>
    private static void ReadArray(this BinaryReader a, TrackingState[] s)
    {for(var i = 0; i < s.Length; i++){s[i] = (TrackingState)a.ReadByte();};
    }
    
    private static void WriteArray(this BinaryWriter a, Vector32[] s)
    {for(var i = 0; i < s.Length; i++){BinaryVectorExtensions.WriteSingleVector(a,ref s[i]);}
    }
    
    private static void ReadArray(this BinaryReader a, Vector32[] s)
    {for(var i = 0; i < s.Length; i++){BinaryVectorExtensions.ReadSingleVectorInto(a,out s[i]);}
    }
    
    private static void WriteArray(this BinaryWriter a, Vector42[] s)
    {for(var i = 0; i < s.Length; i++){BinaryExtensions2.WriteVector4Single(a,ref s[i]);}
    }
    
    private static void ReadArray(this BinaryReader a, Vector42[] s)
    {for(var i = 0; i < s.Length; i++){BinaryExtensions2.ReadVector4SingleInto(a,out s[i]);}
    }
    
    private static void WriteArray(this BinaryWriter a, JointState[] s)
    {
        foreach(var item in s)
        {
            a.Write((byte)item);
        }
    }
    
    private static void ReadArray(this BinaryReader a, JointState[] s)
    {for(var i = 0; i < s.Length; i++){s[i] = (JointState)a.ReadByte();};
    }
    
    private static void WriteArray(this BinaryWriter a, Point2D[] s)
    {for(var i = 0; i < s.Length; i++){BinaryPoint2DExtensions.WriteSinglePoint(a,ref s[i]);}
    }
    
    private static void ReadArray(this BinaryReader a, Point2D[] s)
    {for(var i = 0; i < s.Length; i++){BinaryPoint2DExtensions.ReadSinglePointInto(a,out s[i]);}
    }
}
