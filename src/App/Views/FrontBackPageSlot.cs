/*
 * A page slot holding two exercise records, one for the skeleton view and one for the page view.
 * It flips between a front layout that uses the exercise's own offset style and a back layout that
 * uses fixed opposite vertical offsets. The records and the style are looked up once, at
 * construction.
 */
using System;
using System.Windows;

namespace App.Views
{
    internal sealed class
    FrontBackPageSlot : PageSlot
    {
        readonly ExerciseRecord primaryRecord;
        readonly ExerciseRecord secondaryRecord;
        readonly WeightedOffset offset;

        bool isFrontView;

        public
        FrontBackPageSlot(AssessmentSession session, IExerciseView view) : base(session, view)
        {
            this.primaryRecord = session.GetRecord().FindExercise(view.GetExerciseId());
            this.secondaryRecord = session.GetRecord().FindExercise(view.GetSecondExerciseId());
            this.offset = view.GetExerciseStyle();

            // The field starts false, so assigning true counts as a change and runs the setter,
            // which applies the initial front offsets.
            this.IsFrontView = true;
        }

        public Boolean
        IsFrontView
        {
            get
            {
                return this.isFrontView;
            }

            set
            {
                // When SetProperty reports no change, the offsets already applied stay as they
                // are.
                if (!this.SetProperty(value, ref this.isFrontView, StringTable.Resolve(1922820850)))
                    return;

                if (this.isFrontView)
                {
                    this.offset.ApplyDirectionalOffset(this.GetSkeletonView(), this.primaryRecord);
                    this.offset.ApplyDirectionalOffset(this.GetPageView(), this.secondaryRecord);
                }
                else
                {
                    // In the back layout, the two views get opposite fixed directions, PosY and
                    // NegY, whatever the stored style.
                    WeightedOffset.PosY.ApplyDirectionalOffset(this.GetSkeletonView(), this.primaryRecord);
                    WeightedOffset.NegY.ApplyDirectionalOffset(this.GetPageView(), this.secondaryRecord);
                }
            }
        }
    }
}
