/*
 * Defines rate names and monthly rate rows, with lookups over them, all read from PmsDatabase.
 * SdhRateNames answers per-rate questions by searching the rate name table directly. SdhMonthRates
 * loads the rows of one rate name for one month, and each kRateVals row carries 31 daily values
 * per price band. IsValidChannelPackage ties the two together by loading the current month's rows
 * of a rate and counting its extras.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    [Serializable]
    public class SdhRateName
    {
        public int RateNameID;
        public string Name;
        public string Description;
        public DateTime LastDate;
        public bool IsPackage;
        public bool IsPackageInclusive;
        public bool IsActive;
        public bool ConfOnlyRate;
    }

    public static class SdhRateNames
    {
        public static List<SdhRateName> LoadAll()
        {
            return PmsDatabase.Copy(PmsDatabase.RateNames);
        }

        /// <summary>
        /// A package can be sold on a channel when its extras keep to that channel's rules:
        /// at most 4 on an OTA, at most 10 on the own website, and none at a Single rate.
        /// </summary>
        public static bool IsValidChannelPackage(int pRateNameID, bool pOwnWebsiteChannel)
        {
            // Only the current month is checked, so the answer can change when the month turns.
            SdhMonthRates lMonthRates = new SdhMonthRates(DateTime.Now.Month, DateTime.Now.Year, pRateNameID);
            // Rows with mProductID -1 are accommodation rows and are not counted as extras.
            List<SdhMonthRates.kRateVals> lExtras = lMonthRates.mRateVals.Where(R => R.mProductID >= 0).ToList();

            if (pOwnWebsiteChannel)
                return lExtras.Count <= 10 && !lExtras.Any(R => R.mRateType == (int)RateType.Single);

            // For example, 5 extras with none at Single gives false here but true for the own
            // website; one Single extra makes both false, and no extras makes both true.
            return lExtras.Count <= 4 && !lExtras.Any(R => R.mRateType == (int)RateType.Single);
        }

        public static bool IsConfOnlyRate(int pRateNameID)
        {
            SdhRateName lRateName = find(pRateNameID);
            return lRateName != null && lRateName.ConfOnlyRate;
        }

        public static string GetRateName(int pRateNameID)
        {
            return find(pRateNameID)?.Name ?? string.Empty;
        }

        public static string getRateDescription(int pRateNameID)
        {
            return find(pRateNameID)?.Description ?? string.Empty;
        }

        public static bool IsPackageInclusive(int pRateNameID)
        {
            SdhRateName lRateName = find(pRateNameID);
            return lRateName != null && lRateName.IsPackageInclusive;
        }

        /// <summary>
        /// Searches PmsDatabase.RateNames directly rather than SdlCache.RateNames, so it sees rate
        /// names added after the cache was filled.
        /// </summary>
        private static SdhRateName find(int pRateNameID)
        {
            return PmsDatabase.RateNames.Find(R => R.RateNameID == pRateNameID);
        }
    }

    public class SdhMonthRates
    {
        /// <summary>
        /// Stays null after the parameterless constructor until Load runs.
        /// </summary>
        public List<kRateVals> mRateVals;

        public SdhMonthRates()
        {
        }

        public SdhMonthRates(int pMonth, int pYear, int pRateNameID)
        {
            Load(pRateNameID, pMonth, pYear);
        }

        public void Load(int pRateNameID, int pMonth, int pYear)
        {
            // Load takes the rate name first, while the constructor takes it last; rows of every
            // venue and product type for that rate and month are kept.
            mRateVals = PmsDatabase.Copy(PmsDatabase.MonthRates.FindAll(R => R.mRateNameID == pRateNameID && R.mMonth == pMonth && R.mYear == pYear));
        }

        /// <summary>
        /// The months (first day of each) for which accommodation rates of the rate are saved.
        /// </summary>
        public static List<DateTime> GetAccomSavedDates(int pRateNameID)
        {
            // Distinct merges product types that share a month: rows for two types in March and
            // one in May give March 1 and May 1, in ascending order.
            return PmsDatabase.MonthRates.Where(R => R.mRateNameID == pRateNameID && R.mProductID < 0)
                .Select(R => new DateTime(R.mYear, R.mMonth, 1)).Distinct().OrderBy(D => D).ToList();
        }

        /// <summary>
        /// One month's rates of one product type (mProductID -1) or one extra product; a value a day.
        /// </summary>
        [Serializable]
        public class kRateVals
        {
            public int mMonthRateID;
            /// <summary>
            /// -1 marks a product type's accommodation row, and 0 or above names an extra product.
            /// </summary>
            public int mProductID = -1;
            public int mProductTypeID;
            public int mVenueID;
            public int mMonth;
            public int mYear;
            /// <summary>
            /// Compared with the RateType values 1 Single, 2 PerUnit and 0 onRequest; 0 is also the
            /// default.
            /// </summary>
            public int mRateType;
            public int mRateNameID;
            public bool mIsActive;
            public bool mIsPackage;

            public List<decimal> mAdult1 = days<decimal>();
            public List<decimal> mAdult2 = days<decimal>();
            public List<decimal> mAdult3 = days<decimal>();
            public List<decimal> mAdult4 = days<decimal>();
            public List<decimal> mAdult5 = days<decimal>();
            public List<decimal> mAdult6 = days<decimal>();
            public List<decimal> mAdult7 = days<decimal>();
            public List<decimal> mAdult8 = days<decimal>();
            public List<decimal> mAdult9p = days<decimal>();
            public List<decimal> mChild1 = days<decimal>();
            public List<decimal> mChild2 = days<decimal>();
            public List<decimal> mChild3 = days<decimal>();
            public List<decimal> mUnit = days<decimal>();
            public List<decimal> mAdultpp = days<decimal>();
            public List<decimal> mChild1pp = days<decimal>();
            public List<decimal> mChild2pp = days<decimal>();
            public List<decimal> mChild3pp = days<decimal>();
            public List<int> mQuantity = days<int>();

            /// <summary>
            /// Returns a list already holding 31 default values, so callers can set any day by
            /// index; a list with only a capacity of 31 would have a Count of 0 and throw.
            /// </summary>
            private static List<T> days<T>()
            {
                return new List<T>(new T[SBase.Constants.DAYS_IN_LARGEST_MONTH]);
            }
        }
    }
}
