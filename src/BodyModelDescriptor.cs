/*
 * Holds a body model's identifier, three enum types with their integer values, and a list of
 * BoneLink entries, all fixed at construction. The accessors return those fields unchanged. The
 * Format methods turn an integer into a display name from the matching enum for a given culture,
 * using EnumHelper. The lookup methods scan the BoneLink list in order, matching on segment index,
 * line index or segment kind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Gallabex.CapturedData;

public sealed class BodyModelDescriptor {
  readonly BodyModelId bodyModelId;
  readonly Type segmentEnum;
  readonly int segmentCount;
  readonly int segmentMax;
  readonly IReadOnlyList<BoneLink> sequences;
  readonly Type regionEnum;
  readonly int regionCount;
  readonly Type sideEnum;
  readonly int sideCount;

  internal BodyModelDescriptor(
    BodyModelId bodyModelId,
    Type segmentEnum,
    int segmentCount,
    int segmentMax,
    IReadOnlyList<BoneLink> sequences,
    Type regionEnum,
    int regionCount,
    Type sideEnum,
    int sideCount) {

    /* Accessed using inline methods: */
    this.bodyModelId = bodyModelId;
    this.segmentEnum = segmentEnum;
    this.segmentCount = segmentCount;
    this.segmentMax = segmentMax;

    this.sequences = sequences;
    this.regionEnum = regionEnum;
    this.regionCount = regionCount;
    this.sideEnum = sideEnum;
    this.sideCount = sideCount;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public BodyModelId GetModelId() => bodyModelId;

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Type GetValueType() => segmentEnum;

  public string FormatValue(int i, CultureInfo f) => EnumHelper.GetFieldDisplayName(segmentEnum, i, f);

  /// <summary>
  /// GetRangeStart returns the segmentCount constructor argument, and GetRangeEnd returns
  /// segmentMax.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public int GetRangeStart() => segmentCount;

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public int GetRangeEnd() => segmentMax;

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public IReadOnlyList<BoneLink> GetItems() => sequences;

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Type GetKeyType() => regionEnum;

  public string FormatKey(int i, CultureInfo f) => EnumHelper.GetFieldDisplayName(regionEnum, i, f);

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public int GetCount() => regionCount;

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public Type GetEnumType() => sideEnum;

  public string FormatEnum(int i, CultureInfo f) => EnumHelper.GetFieldDisplayName(sideEnum, i, f);

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public int GetDefaultValue() => sideCount;

  [Pure]
  public BoneLink FindItem(int segmentIndex) {
    // Returns the first link whose segment index matches, or null when none does; if segment
    // indices repeat, the later links are never found here.
    return GetItems().FirstOrDefault(sequence => sequence.GetSegmentIndex() == segmentIndex);
  }

  [Pure]
  public int IndexOf(int segmentIndex) {
    var sequence = GetItems().FirstOrDefault(s => s.GetSegmentIndex() == segmentIndex);

    // -1 means no link has this segment index, e.g. asking for 7 when the links hold 3 and 5 gives
    // -1.
    return sequence != null ? sequence.GetLineIndex() : -1;
  }

  [Pure]
  public IEnumerable<int> SelectLineIndices(int lineIndex) {
    // Deferred: the filter runs on each enumeration, in list order, and yields nothing for a line
    // index no link uses.
    return 
      GetItems()
        .Where(sequence => sequence.GetLineIndex() == lineIndex)
        .Select(sequence => sequence.GetSegmentIndex());
  }

  [Pure]
  public IEnumerable<int> SelectIndicesByKind(BodySegment kind) {
    // Kinds are compared with ==, and every matching link's segment index is kept in list order;
    // this is also evaluated lazily.
    return 
      GetItems()
        .Where(sequence => sequence.GetKind() == kind)
        .Select(sequence => sequence.GetSegmentIndex());
  }
}
