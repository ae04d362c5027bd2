using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Views
{
    public sealed class EnumSettingViewModel : SettingViewModel
    {
        readonly IEnumerable<EnumItem> items;

        public EnumSettingViewModel(SettingDefinition definition, bool s) : base(definition, s)
        {
            var rule = (SettingRule.EnumRule)GetValidator();
            // ToArray builds the list once, in the order GetEnumValues returns it. The cast above
            // throws if the validator is not an EnumRule.
            items = rule.GetEnumType().GetEnumValues().Cast<Enum>().Select(static value => new EnumItem(value)).ToArray();
        }

        public IEnumerable<EnumItem> Items => items;

        public sealed class EnumItem
        {
            readonly Enum value;
            readonly string description;

            public EnumItem(Enum value)
            {
                this.value = value;
                description = EnumHelper.GetEnumDisplayName(value, null);
            }

            public Enum Value => value;
            public string Description => description;
        }
    }
}
