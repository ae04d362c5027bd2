/*
 * Collects everything recorded for one scan into one mutable object: its identity and owning org
 * unit, the language, the installation where it was taken, facts about the person scanned, version
 * and sensor details, who captured it, and a list of ExerciseData entries. It is internal and has
 * no logic of its own, and every property reads or writes a private field directly. The two list
 * properties start as empty lists, while the string fields start as null until set.
 */
namespace Gallabex.Communication.Shared
{
    using System.Collections.Generic;
    using Gallabex.BaseDataTypes;

    internal sealed class ScanData
    {
        /// <summary>
        /// Both lists are created here so a new instance can be filled by adding to
        /// PersonDiscomfortAreas and Exercises without first assigning them.
        /// </summary>
        private List<DiscomfortArea> personDiscomfortAreas = new List<DiscomfortArea>();
        private List<ExerciseData> exercises = new List<ExerciseData>();

        public ScanData()
        {
        }

        public ScanIdentity ScanIdentity
        {
            get
            {
                return this.scanIdentity;
            }
            set
            {
                this.scanIdentity = value;
            }
        }

        /// <summary>
        /// OwnerOrgUnit and InstallationOrgUnit share the type OrgUnitCode but are separate fields,
        /// and setting one leaves the other unchanged. The unit that owns the scan is therefore
        /// recorded apart from the unit of the installation it was taken at.
        /// </summary>
        public OrgUnitCode OwnerOrgUnit
        {
            get
            {
                return this.ownerOrgUnit;
            }
            set
            {
                this.ownerOrgUnit = value;
            }
        }

        public Language Language
        {
            get
            {
                return this.language;
            }
            set
            {
                this.language = value;
            }
        }

        public OrgUnitCode InstallationOrgUnit
        {
            get
            {
                return this.installationOrgUnit;
            }
            set
            {
                this.installationOrgUnit = value;
            }
        }

        public string InstallationName
        {
            get
            {
                return this.installationName;
            }
            set
            {
                this.installationName = value;
            }
        }

        public int PersonAge
        {
            get
            {
                return this.personAge;
            }
            set
            {
                this.personAge = value;
            }
        }

        /// <summary>
        /// The getter hands out the stored list itself, so adding to it changes this scan. The
        /// setter replaces the reference and accepts null, after which the getter returns null.
        /// </summary>
        public List<DiscomfortArea> PersonDiscomfortAreas
        {
            get
            {
                return this.personDiscomfortAreas;
            }
            set
            {
                this.personDiscomfortAreas = value;
            }
        }

        public Gender PersonGender
        {
            get
            {
                return this.personGender;
            }
            set
            {
                this.personGender = value;
            }
        }

        public bool PersonHasFalls
        {
            get
            {
                return this.personHasFalls;
            }
            set
            {
                this.personHasFalls = value;
            }
        }

        /// <summary>
        /// Stored as a double in kilograms exactly as given; the setter does not convert units or
        /// limit the range, and a new instance reads 0.
        /// </summary>
        public double PersonWeightKg
        {
            get
            {
                return this.personWeightKg;
            }
            set
            {
                this.personWeightKg = value;
            }
        }

        public DominantSide PersonDominantSide
        {
            get
            {
                return this.personDominantSide;
            }
            set
            {
                this.personDominantSide = value;
            }
        }

        public string PostureScanVersion
        {
            get
            {
                return this.postureScanVersion;
            }
            set
            {
                this.postureScanVersion = value;
            }
        }

        public string MainSensorId
        {
            get
            {
                return this.mainSensorId;
            }
            set
            {
                this.mainSensorId = value;
            }
        }

        public string CapturedBy
        {
            get
            {
                return this.capturedBy;
            }
            set
            {
                this.capturedBy = value;
            }
        }

        /// <summary>
        /// Same ownership as PersonDiscomfortAreas: the getter returns the live list of
        /// ExerciseData entries and the setter swaps it for another list.
        /// </summary>
        public List<ExerciseData> Exercises
        {
            get
            {
                return this.exercises;
            }
            set
            {
                this.exercises = value;
            }
        }

        private ScanIdentity scanIdentity;
        private OrgUnitCode ownerOrgUnit;
        private Language language;
        private OrgUnitCode installationOrgUnit;
        private string installationName;
        private int personAge;
        private Gender personGender;
        private bool personHasFalls;
        private double personWeightKg;
        private DominantSide personDominantSide;
        private string postureScanVersion;
        private string mainSensorId;
        private string capturedBy;
    }
}
