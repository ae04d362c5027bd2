/*
 * Supplies the general questionnaire's display strings and its age and weight limits. Most labels
 * come from the localized resources, but the gender options use the display names of the Gender
 * values, with Unknown serving as the other choice. The two validators check a value against both
 * limits inclusively.
 */
using Gallabex.BaseDataTypes;
using Gallabex.Questionnaire.Properties;
using System.Diagnostics.Contracts;

namespace Gallabex.Questionnaire
{
    internal static class GeneralQuestionnaire
    {
        #region Basic strings such as titles, label names, etc.

        public static string Title => Resources.GeneralQuestionnaireScreenCaption;

        public static string YesLabel => Resources.YesLabel;
        public static string NoLabel => Resources.NoLabel;

        public static string GenderLabel => Resources.GenderLabel;
        public static string DominantSideLabel => Resources.DominantSideLabel;
        public static string MaleLabel => EnumHelper.GetEnumDisplayName(Gender.Male, null);
        public static string FemaleLabel => EnumHelper.GetEnumDisplayName(Gender.Female, null);
        public static string OtherGenderLabel => EnumHelper.GetEnumDisplayName(Gender.Unknown, null);

        public static string AgeLabel => Resources.AgeLabel;
        public static string WeightLabel => Resources.WeightLabel;

        public static string IAmPainFreeLabel => Resources.IAmPainFreeLabel;
        public static string IHaveHadAFall => Resources.IHaveHadAFall;
        public static string IWillTerminateCheckbox => Resources.IWillTerminateCheckbox;

        #endregion Basic strings such as titles, label names, etc.


        #region Form restrictions

        public static int MinAge => 1;
        public static int MaxAge => 120;

        [Pure]
        public static bool IsAgeValid(int age)
        {
            // Both ends are inclusive: 1 and 120 pass, while 0 and 121 fail.
            return MinAge <= age
                && age <= MaxAge;
        }

        public static float MinWeight => 1.0f;
        public static float MaxWeight => 250.0f;

        [Pure]
        public static bool IsWeightValid(float weight)
        {
            // Both ends are inclusive, so 1.0 and 250.0 pass; NaN fails because every comparison
            // with it is false.
            return MinWeight <= weight
                && weight <= MaxWeight;
        }

        #endregion Form restrictions
    }
}
