/*
 * Holds the results for one exercise of a scan as a mutable bag of values: which exercise ran, in
 * what mode, how many frames were captured at what measured rate, how many attempts it took and
 * why it failed. The class is internal and has no behaviour beyond get and set accessors. ScanData
 * keeps a list of these in its Exercises property.
 */
namespace Gallabex.Communication.Shared
{
    using System.Collections.Generic;
    using Gallabex.BaseDataTypes;

    internal sealed class ExerciseData
    {
        /// <summary>
        /// Starts as an empty list so callers can add reasons straight away. The setter can replace
        /// it with another list or with null. The getter returns the stored reference itself, so
        /// changes made through it show up here.
        /// </summary>
        private List<ExerciseFailureReason> failureReasons = new List<ExerciseFailureReason>();

        public ExerciseData()
        {
        }

        public ExerciseId Exercise
        {
            get
            {
                return this.exerciseId;
            }
            set
            {
                this.exerciseId = value;
            }
        }

        public ExerciseMode ExerciseMode
        {
            get
            {
                return this.exerciseMode;
            }
            set
            {
                this.exerciseMode = value;
            }
        }

        public int FrameCount
        {
            get
            {
                return this.frameCount;
            }
            set
            {
                this.frameCount = value;
            }
        }

        public double ActualFramesPerSecond
        {
            get
            {
                return this.actualFramesPerSecond;
            }
            set
            {
                this.actualFramesPerSecond = value;
            }
        }

        public int Attempts
        {
            get
            {
                return this.attempts;
            }
            set
            {
                this.attempts = value;
            }
        }

        public List<ExerciseFailureReason> FailureReasons
        {
            get
            {
                return this.failureReasons;
            }
            set
            {
                this.failureReasons = value;
            }
        }

        private ExerciseId exerciseId;

        private ExerciseMode exerciseMode;

        private int frameCount;
        private double actualFramesPerSecond;
        private int attempts;
    }
}
