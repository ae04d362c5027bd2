namespace App.Views
{
    /// <summary>
    /// Setting edited as a single line of text; the fallback editor for rules without their own.
    /// </summary>
    public sealed class TextSettingItem : SettingViewModel
    {
        public TextSettingItem(SettingDefinition definition, bool isEditable)
            : base(definition, isEditable)
        {
        }
    }
}
