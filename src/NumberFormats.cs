/*
 * Gives a lazily made invariant number format with a space group separator, e.g. 1234567 formatted
 * with N0 gives 1 234 567.
 */
using System.Globalization;

namespace Solrovik
{
    public static class NumberFormats
    {
        private static NumberFormatInfo _spacedNumber;
        
        public static NumberFormatInfo SpacedNumber
        {
            get
            {
                if (_spacedNumber == null)
                {
                    // The format is cloned because the invariant format is read-only and cannot
                    // take a new separator.
                    SpacedNumber = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                    SpacedNumber.NumberGroupSeparator = " ";
                }
                
                return _spacedNumber;
            }

            private set => _spacedNumber = value;
        }
    }
}
