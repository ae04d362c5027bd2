/*
 * Exposes the permission screen's caption, introduction, main text and confirmation checkbox
 * label, each read from resources when accessed.
 */
using Gallabex.Questionnaire.Properties;

namespace Gallabex.Questionnaire
{
    internal static class Permission
    {
        public static string Title => Resources.PermissionScreenCaption;
        public static string IntroductionText => Resources.PermissionScreenIntroductionText;
        public static string PermissionText => Resources.PermissionScreenMainText;
        public static string ConfirmCheckboxText => Resources.PermissionScreenCheckboxText;
    }
}
