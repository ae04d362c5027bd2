/*
 * Wraps an integer setting whose validator must be an integer range rule, and copies that rule's
 * optional bounds once at construction for binding.
 */
namespace App.Views
{
    /// <summary>
    /// Setting view model for an integer with an optional range.
    /// </summary>
    public sealed class IntRangeOption : SettingViewModel
    {
        private readonly int? _loUlpRange;
        private readonly int? _hiUlpRange;

        public IntRangeOption(SettingDefinition model, bool randomText)
            : base(model, randomText)
        {
            // A direct cast, so a validator of any other type throws InvalidCastException here.
            SettingRule.IntegerRangeRule range = (SettingRule.IntegerRangeRule)GetValidator();

            _loUlpRange = range.Min;
            _hiUlpRange = range.Max;
        }

        public int? Min => _loUlpRange;

        public int? Max => _hiUlpRange;

        /// <summary>
        /// A one-sided bound, such as Min 0 with no Max, gives false.
        /// </summary>
        public bool IsRange => Min.HasValue && Max.HasValue;
    }
}
