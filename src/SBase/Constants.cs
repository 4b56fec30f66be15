/*
 * Holds 31, the length of every daily list in kRateVals.
 */
namespace SBase
{
    public static class Constants
    {
        public const int DAYS_IN_LARGEST_MONTH = 31;
    }
}
