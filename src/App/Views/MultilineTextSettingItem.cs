namespace App.Views
{
    /// <summary>
    /// Setting edited as text of several lines.
    /// </summary>
    public sealed class MultilineTextSettingItem : SettingViewModel
    {
        public MultilineTextSettingItem(SettingDefinition definition, bool isEditable)
            : base(definition, isEditable)
        {
        }
    }
}
