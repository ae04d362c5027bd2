/*
 * Holds two counts of scans, those accessible and those not accessible, as settable integers.
 */
namespace Gallabex.Communication.Shared
{
    using Gallabex.BaseDataTypes;

    internal sealed class ScansAccessibilityData
    {
        /// <summary>
        /// Both counts start at 0 and the setters accept any int, including negative values. No
        /// member keeps the two counts consistent with each other or derives a total.
        /// </summary>
        public int AccessibleScanCount
        {
            get
            {
                return this.accessibleScanCount;
            }

            set
            {
                this.accessibleScanCount = value;
            }
        }

        public int InaccessibleScanCount
        {
            get
            {
                return this.inaccessibleScanCount;
            }

            set
            {
                this.inaccessibleScanCount = value;
            }
        }

        private int accessibleScanCount;
        private int inaccessibleScanCount;
    }
}
