/*
 * Holds one shared localized resource object for the lab resources, created once when the class is
 * first used.
 */
namespace App.Views
{
    /// <summary>
    /// Access to the localized lab resources.
    /// </summary>
    public static class LabResources
    {
        private static LocalizedResourceObject _resources = new LocalizedResourceObject(typeof(Gallabex.Lab.Properties.Resources));

        public static LocalizedResourceObject Resources
        {
            get
            {
                return _resources;
            }
        }
    }
}
