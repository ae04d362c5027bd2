/*
 * Holds two shared localized resource objects, one for the feedback module and one for the base
 * data types module, each created once when the class is first used and returned unchanged by its
 * property.
 */
namespace App.Views
{
    /// <summary>
    /// Access to the localized resources of the feedback and base data type modules.
    /// </summary>
    public static class ModuleResources
    {
        private static LocalizedResourceObject _feedbackResources = new LocalizedResourceObject(typeof(Gallabex.Feedback.Properties.Resources));
        private static LocalizedResourceObject _baseDataTypesResources = new LocalizedResourceObject(typeof(Gallabex.BaseDataTypes.Properties.Resources));

        public static LocalizedResourceObject FeedbackResources
        {
            get
            {
                return _feedbackResources;
            }
        }

        public static LocalizedResourceObject BaseDataTypesResources
        {
            get
            {
                return _baseDataTypesResources;
            }
        }
    }
}
