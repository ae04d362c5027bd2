namespace App.Views
{
    public sealed class YesNoSettingViewModel : SettingViewModel
    {
        public YesNoSettingViewModel(SettingDefinition definition, bool isEditable)
            : base(definition, isEditable)
        {
        }

        public bool Yes
        {
            // Reads false when Value is null or not a bool, so Yes and No can both be false.
            get => object.Equals(Value, true);
            // Assigning false does nothing. Value only changes when this side is chosen, and No
            // then reads true through the shared Value.
            set
            {
                if (value)
                {
                    Value = true;
                }
            }
        }

        public bool No
        {
            get => object.Equals(Value, false);
            set
            {
                if (value)
                {
                    Value = false;
                }
            }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A change to this one property re-raises notifications for two others. The recursion
            // ends only because those names differ from this one.
            if (propertyName == StringTable.Resolve(1922800717))
            {
                OnPropertyChanged(StringTable.Resolve(1922786087));
                OnPropertyChanged(StringTable.Resolve(1922767637));
            }
        }
    }
}
