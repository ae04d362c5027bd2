using Gallabex.CapturedData;

using System.Collections.Generic;
using System.Diagnostics.Contracts;

/// <summary>
/// Skeletal model according to <see cref="BodyModelId.Kinect2"/>
/// </summary>
static class BodyModelDefinitions
  {

  /// <summary>
  /// Each BoneLink joins two joint indexes and tags the body segment. Indexes must stay below 25,
  /// the joint count both descriptors pass. This list must stay declared above the descriptors, or
  /// they receive null. Both fingertip links start at the wrist, not at the hand.
  /// </summary>
  private static readonly IReadOnlyList<BoneLink> kinect2LineSegmentsForSkeleton2
    = new List<BoneLink>
      {
            /*spine box*/
      new BoneLink(0/*Spine-Base*/,1/*Spine-Mid*/, BodySegment.Spine),
      new BoneLink(1/*Spine-Mid*/,20/*Spine-Shoulder pseudo joint*/, BodySegment.Spine),
      new BoneLink(20/*Spine-Shoulder pseudo joint*/,2/*Neck*/, BodySegment.Neck),
      new BoneLink(2/*Neck*/,3/*Head*/, BodySegment.Head),

            /*left arm including a second

            line for hand*/
      new BoneLink(20/*Spine-Shoulder pseudo joint*/,4/*Left-Shoulder*/, BodySegment.LeftArm),
      new BoneLink(4/*Left-Shoulder*/,5/*Left-Elbow*/, BodySegment.LeftArm),
      new BoneLink(5/*Left-Elbow*/,6/*Left-Wrist*/, BodySegment.LeftArm),
      new BoneLink(6/*Left-Wrist*/,7/*Left-Hand*/, BodySegment.LeftArm),
      new BoneLink(7/*Left-Hand*/,21/*Left-Thumb*/, BodySegment.LeftArm),
      new BoneLink(6/*Left-Wrist*/,22/*Left-Fingertip (pseudo joint from hand tip)*/, BodySegment.LeftArm),

            /*right arm including a second

            line for hand*/
      new BoneLink(20/*Spine-Shoulder pseudo joint*/,8/*Right-Shoulder*/, BodySegment.RightArm),
      new BoneLink(8/*Right-Shoulder*/,9/*Right-Elbow*/, BodySegment.RightArm),
      new BoneLink(9/*Right-Elbow*/,10/*Right-Wrist*/, BodySegment.RightArm),
      new BoneLink(10/*Right-Wrist*/,11/*Right-Hand*/, BodySegment.RightArm),
      new BoneLink(11/*Right-Hand*/,23/*Right-Thumb*/, BodySegment.RightArm),
      new BoneLink(10/*Right-Wrist*/,24/*Right-Fingertip (pseudo joint from hand tip)*/, BodySegment.RightArm),

            /*left leg*/
      new BoneLink(0/*Spine-Base*/,12/*Left-Hip*/, BodySegment.LeftLeg),
      new BoneLink(12/*Left-Hip*/,13/*Left-Knee*/, BodySegment.LeftLeg),
      new BoneLink(13/*Left-Knee*/,14/*Left-Ankle*/, BodySegment.LeftLeg),
      new BoneLink(14/*Left-Ankle*/,15/*Left-Foot*/, BodySegment.LeftLeg),

            /*right leg*/
      new BoneLink(0/*Spine-Base*/,16/*Right-Hip*/, BodySegment.RightLeg),
      new BoneLink(16/*Right-Hip*/,17/*Right-Knee*/, BodySegment.RightLeg),
      new BoneLink(17/*Right-Knee*/,18/*Right-Ankle*/, BodySegment.RightLeg),
      new BoneLink(18/*Right-Ankle*/,19/*Right-Foot*/, BodySegment.RightLeg),
      };



  /// <summary>
  /// 25 joints, laid out by Kinect2JointIndexes.
  /// </summary>
  public static readonly BodyModelDescriptor Kinect2Descriptor
    = new BodyModelDescriptor ( BodyModelId.Kinect2,
      typeof ( Kinect2JointIndexes ), 25, 0,
      kinect2LineSegmentsForSkeleton2,
      typeof ( Kinect2FeatureIndexes ),
      6,
      typeof ( Kinect2PointIndexes ), 0 );


  /// <summary>
  /// Shares the joint layout and bone list with Kinect2Descriptor. Only two count arguments differ:
  /// 12 instead of 6, and 5 instead of 0.
  /// </summary>
  public static readonly BodyModelDescriptor Kinect2WithFaceDescriptor
    = new BodyModelDescriptor ( BodyModelId.Kinect2WithFace,
      typeof ( Kinect2JointIndexes ), 25, 0,
      kinect2LineSegmentsForSkeleton2,
      typeof ( Kinect2FeatureIndexes ),
      12,
      typeof ( Kinect2PointIndexes ), 5 );

  /// <summary>
  /// Returns the shared static instances. An unsupported id throws ArgumentOutOfRangeException,
  /// unless returnNullInNotFounded is true, in which case it returns null.
  /// </summary>
  [Pure]
  public static BodyModelDescriptor GetDescriptor (
    BodyModelId a, bool returnNullInNotFounded )
    {
    switch ( a )
      {
      case BodyModelId.Kinect2:
        return Kinect2Descriptor;
      case BodyModelId.Kinect2WithFace:
        return Kinect2WithFaceDescriptor;
      default:
        if ( !returnNullInNotFounded )
          throw new System.ArgumentOutOfRangeException ( "The body model id is not supported: " + a );

        return null;
      }
    }
  }
