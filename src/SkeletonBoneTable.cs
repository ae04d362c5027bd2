/*
 * Combines raw skeleton joint positions into one weighted point. Each of the 14 table entries
 * names two joint indices through GetJointParents, interpolates between those joints with the
 * entry's Threshold as factor, and scales the result by the entry's Weight. ComputeWeightedLength
 * adds these products over the whole table. GetJointIndices reports which joint indices the table
 * reads, and only the Kinect2 body models are accepted.
 */
using System;
using System.Collections.Generic;
using Gallabex.CapturedData;

static class SkeletonBoneTable
{
    /// <summary>
    /// Body segment classifications from biomechanics analysis
    /// </summary>
    internal enum BoneType : byte
    {
        Left_Shoulder,
        Right_Shoulder,
        Left_Elbow,
        Right_Elbow,
        Left_Wrist,
        Right_Wrist,
        Left_Hip,
        Right_Hip,
        Left_Knee,
        Right_Knee,
        Left_Ankle,
        Right_Ankle,
        Chest,
        Center
    }

    /// <summary>
    /// Left and right entries carry equal values. The weights add up to 1.0 (0.497 for Center,
    /// 0.100 for each ankle, and so on), so the sum in ComputeWeightedLength is a weighted average
    /// of the interpolated points.
    /// </summary>
    static Dictionary<BoneType, BoneEntry> ModeledJointShapeAnalyses = new Dictionary<BoneType, BoneEntry>
    {
        { BoneType.Left_Shoulder,  new BoneEntry(BoneType.Left_Shoulder,  0.006, 0.506) },
        { BoneType.Right_Shoulder, new BoneEntry(BoneType.Right_Shoulder, 0.006, 0.506) },
        { BoneType.Left_Elbow,     new BoneEntry(BoneType.Left_Elbow,     0.016, 0.430) },
        { BoneType.Right_Elbow,    new BoneEntry(BoneType.Right_Elbow,    0.016, 0.430) },
        { BoneType.Left_Wrist,     new BoneEntry(BoneType.Left_Wrist,     0.028, 0.436) },
        { BoneType.Right_Wrist,    new BoneEntry(BoneType.Right_Wrist,    0.028, 0.436) },
        { BoneType.Left_Hip,       new BoneEntry(BoneType.Left_Hip,       0.0145, 0.50) },
        { BoneType.Right_Hip,      new BoneEntry(BoneType.Right_Hip,      0.0145, 0.50) },
        { BoneType.Left_Knee,      new BoneEntry(BoneType.Left_Knee,      0.0465, 0.433) },
        { BoneType.Right_Knee,     new BoneEntry(BoneType.Right_Knee,     0.0465, 0.433) },
        { BoneType.Left_Ankle,     new BoneEntry(BoneType.Left_Ankle,     0.100,  0.433) },
        { BoneType.Right_Ankle,    new BoneEntry(BoneType.Right_Ankle,    0.100,  0.433) },
        { BoneType.Chest,          new BoneEntry(BoneType.Chest,          0.081,  0.330) },
        { BoneType.Center,         new BoneEntry(BoneType.Center,         0.497,  0.500) },
    };

    public static int[] GetJointIndices()
    {
        // The set removes indices shared by neighbouring entries; for example, 6 is used by both
        // Left_Shoulder and Left_Elbow. The 28 indices collapse to 20 distinct values, returned in
        // no order a caller should rely on.
        HashSet<int> jointTypes = new HashSet<int>();

        foreach (KeyValuePair<BoneType, BoneEntry> item in ModeledJointShapeAnalyses)
        {
            int p0 = 0, p1 = 0;
            GetJointParents(item.Value.Bone, ref p0, ref p1);
            jointTypes.Add(p0);
            jointTypes.Add(p1);
        }

        int[] result = new int[jointTypes.Count];
        jointTypes.CopyTo(result);

        return result;
    }

    /// <summary>
    /// The result is a point, not a scalar: each entry's interpolated position times its weight,
    /// summed. rawJointPositions must hold at least 24 entries, because the highest index read is
    /// 23.
    /// </summary>
    public static Vector32 ComputeWeightedLength(BodyModelId bodyModelId, Vector32[] rawJointPositions)
    {
        Vector32 sum = Vector32.Zero;

        foreach (KeyValuePair<BoneType, BoneEntry> item in ModeledJointShapeAnalyses)
        {
            sum += item.Value.Weight * GetBoneLength(bodyModelId, item.Value.Bone, rawJointPositions);
        }

        return sum;
    }

    public static Vector32 GetBoneLength(BodyModelId bodyModelId, BoneType shape, Vector32[] rawJointPositions)
    {
        // Any other body model throws NotImplementedException, so ComputeWeightedLength throws for
        // it as well.
        if (bodyModelId == BodyModelId.Kinect2 || bodyModelId == BodyModelId.Kinect2WithFace)
        {
            int parent0Index = 0;
            int parent1Index = 0;

            GetJointParents(shape, ref parent0Index, ref parent1Index);

            // Threshold is the interpolation factor between the two joints; Center uses joints 0
            // and 20 at 0.5, the midpoint between them.
            return Vector32.Lerp(rawJointPositions[parent0Index], rawJointPositions[parent1Index], ModeledJointShapeAnalyses[shape].Threshold);
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// Both ref parameters are set for each of the 14 defined members; any other BoneType value
    /// throws ApplicationException.
    /// </summary>
    static void GetJointParents(BoneType shape, ref int parent0Index, ref int parent1Index)
    {
        switch (shape)
        {
            case BoneType.Left_Shoulder: { parent0Index = 6; parent1Index = 21; break; }
            case BoneType.Right_Shoulder: { parent0Index = 10; parent1Index = 23; break; }
            case BoneType.Left_Elbow: { parent0Index = 5; parent1Index = 6; break; }
            case BoneType.Right_Elbow: { parent0Index = 9; parent1Index = 10; break; }
            case BoneType.Left_Wrist: { parent0Index = 4; parent1Index = 5; break; }
            case BoneType.Right_Wrist: { parent0Index = 8; parent1Index = 9; break; }
            case BoneType.Left_Hip: { parent0Index = 14; parent1Index = 15; break; }
            case BoneType.Right_Hip: { parent0Index = 18; parent1Index = 19; break; }
            case BoneType.Left_Knee: { parent0Index = 13; parent1Index = 14; break; }
            case BoneType.Right_Knee: { parent0Index = 17; parent1Index = 18; break; }
            case BoneType.Left_Ankle: { parent0Index = 12; parent1Index = 13; break; }
            case BoneType.Right_Ankle: { parent0Index = 16; parent1Index = 17; break; }
            case BoneType.Chest: { parent0Index = 2; parent1Index = 3; break; }
            case BoneType.Center: { parent0Index = 0; parent1Index = 20; break; }
            default:
            {
                    throw new ApplicationException(StringTable.Resolve(1922772233));
            }
        }
    }

    struct BoneEntry
    {
        public BoneType Bone;
        public double Weight;
        public double Threshold;

        public BoneEntry(BoneType bone, double weight, double threshold)
        {
            Bone = bone;
            Weight = weight;
            Threshold = threshold;
        }
    }
}
