/*
 * Holds one captured record: the subject's profile, an ordered list of report states fixed at
 * construction, a capture time kept to whole seconds, and mutable lists of exercise records and
 * annotation buffers. Exercise records are keyed by exercise id through upsert, removal and
 * lookup, while annotations are only appended. The subject's identity and the capture time combine
 * into a ScanIdentity. GetFirstScanPart treats the first report state as the primary one.
 */
using Gallabex.BaseDataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Gallabex.CapturedData
{
    public sealed class Record : ObjectStore
    {
        public static readonly string ContentKey = StringTable.Resolve(1922797120);
        private readonly OrgUnitDescriptor m_ExerciseDataList = new OrgUnitDescriptor();
        /// <summary>
        /// Insertion-ordered list: AddExercise appends without an id check, while UpsertExercise
        /// keeps one entry per id.
        /// </summary>
        private readonly List<ExerciseRecord> m_Exercises = new List<ExerciseRecord>();
        private readonly List<SizedBuffer> m_CustomSurveys = new List<SizedBuffer>();
        private string m_DataCaptureVersion;
        private DateTimeOffset m_CreatedAt;
        private readonly IReadOnlyList<ReportState> m_BranchList;
        private readonly PersonProfile m_OwnerSnapshot;
        private Language? m_UsedLanguage;

        /// <summary>
        /// The given branch always comes first, followed by the non-null additional entries in
        /// their order; only the additional entries are filtered for null. The capture time starts
        /// as now, cut to the second.
        /// </summary>
        public Record(PersonProfile owner, ReportState branch, IEnumerable<ReportState> additionalOrgunitCodes = null)
        {
            m_OwnerSnapshot = owner;
            var list = new[] { branch }.ToList().AsReadOnly();
            if (additionalOrgunitCodes != null)
                list = list.Concat(additionalOrgunitCodes.Where(ouc => ouc != null)).ToList().AsReadOnly();
            m_BranchList = list;
            SetCapturedAt(DateTimeOffset.Now);
        }

        /// <summary>
        /// Takes the list as given, without filtering, so an empty list makes GetFirstScanPart
        /// throw.
        /// </summary>
        internal Record(PersonProfile owner, IReadOnlyList<ReportState> branchList)
        {
            m_OwnerSnapshot = owner;
            m_BranchList = branchList;
            SetCapturedAt(DateTimeOffset.Now);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetLabel() => m_DataCaptureVersion;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetLabel(string value) => m_DataCaptureVersion = value;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTimeOffset GetCapturedAt() => m_CreatedAt;

        /// <summary>
        /// Drops the sub-second part of the clock time but keeps the offset: 10:15:30.8 becomes
        /// 10:15:30.0, so every stored capture time has whole seconds.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetCapturedAt(DateTimeOffset createdAt) => m_CreatedAt = createdAt.AddTicks(-(createdAt.Ticks % TimeSpan.TicksPerSecond));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTime GetCapturedAtDateTime() => m_CreatedAt.DateTime;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTime GetCapturedAtUtc() => m_CreatedAt.UtcDateTime;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public DateTime GetCapturedAtLocal() => m_CreatedAt.LocalDateTime;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public OrgUnitDescriptor GetEventLog() => m_ExerciseDataList;

        public Language? GetLanguage() => m_UsedLanguage;

        public void SetLanguage(Language? value) => m_UsedLanguage = value;

        /// <summary>
        /// First throws InvalidOperationException on an empty list; the public constructor always
        /// puts at least one entry in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReportState GetFirstScanPart() => m_BranchList.First();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IReadOnlyList<ReportState> GetScanParts() => m_BranchList;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetScanPartCount() => m_BranchList.Count;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PersonProfile GetSubject() => m_OwnerSnapshot;

        /// <summary>
        /// Returns null when the subject has no identity; otherwise pairs that identity with the
        /// whole-second capture time.
        /// </summary>
        public ScanIdentity BuildScanIdentity()
        {
            if (GetSubject().GetIdentity() == null)
                return null;
            return new ScanIdentity(GetSubject().GetIdentity(), GetCapturedAt());
        }

        /// <summary>
        /// Returns the backing list itself, so later upserts and removals show through to callers
        /// holding it.
        /// </summary>
        public IReadOnlyList<ExerciseRecord> Exercises
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_Exercises;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetExerciseCount() => m_Exercises.Count;

        internal void AddExercise(ExerciseRecord exercise) => m_Exercises.Add(exercise);

        /// <summary>
        /// Replaces the first exercise with the same id in place, keeping its position, or appends
        /// when none matches: list A, B plus a new B stays A, B' instead of growing.
        /// </summary>
        public void UpsertExercise(ExerciseRecord exercise)
        {
            var oldExercise = m_Exercises.FirstOrDefault(x => x.GetExerciseId() == exercise.GetExerciseId());
            if (oldExercise != null)
            {
                var idx = m_Exercises.IndexOf(oldExercise);
                if (idx >= 0)
                {
                    m_Exercises[idx] = exercise;
                    return;
                }
            }
            m_Exercises.Add(exercise);
        }

        /// <summary>
        /// A null array does nothing; otherwise every exercise whose id is in the array is removed,
        /// duplicates included.
        /// </summary>
        public void RemoveExercises(ExerciseId[] ids)
        {
            if (ids != null)
                m_Exercises.RemoveAll(x => ids.Contains(x.GetExerciseId()));
        }

        /// <summary>
        /// Single throws InvalidOperationException when no exercise, or more than one, has this id;
        /// a duplicate can come from AddExercise.
        /// </summary>
        public ExerciseRecord FindExercise(ExerciseId exerciseId) => Exercises.Single(x => x.GetExerciseId() == exerciseId);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IReadOnlyList<SizedBuffer> GetAnnotations() => m_CustomSurveys;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetAnnotationCount() => m_CustomSurveys.Count;

        public void AddAnnotation(SizedBuffer content)
        {
            m_CustomSurveys.Add(content);
        }

        public void AddAnnotations(IEnumerable<SizedBuffer> content)
        {
            foreach (var next in content)
            {
                m_CustomSurveys.Add(next);
            }
        }

        /// <summary>
        /// True only when the exercise exists, is not empty and its source is one of the report
        /// states.
        /// </summary>
        private bool HasExerciseId(ExerciseRecord exercise)
        {
            if (exercise != null && !exercise.IsEmpty())
                return GetScanParts().Contains(exercise.GetSource());
            else
                return false;
        }

        private bool HasExerciseIdOrNull(ExerciseRecord exercise)
        {
            if (exercise != null && !exercise.IsEmpty())
                return GetScanParts().Contains(exercise.GetSource());
            else
                return false;
        }
    }
}
