// Stand-in for the PMS database (SQL Server, not available here): in-memory tables that
// SdlUtils loads from and saves to. A load returns a copy of the rows; a save writes back.
// Nothing is pre-filled: tests and the example fill the tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SdlUtils.Enums;

namespace SdlUtils
{
    public static class PmsDatabase
    {
        [Serializable]
        public class Activity
        {
            public string Text;
            public ActivityCategory Category;
            public int ID;
            public int UserID;
            public DateTime Date;
        }

        public static List<SdlVenueInfo> Venues;
        public static List<SdlUser> Users;
        public static List<SdhRateName> RateNames;
        public static List<SdhMonthRates.kRateVals> MonthRates;
        public static List<SdhProduct> Products;
        public static List<SdhProductType> ProductTypes;
        public static List<SdlTaxInfo> Taxes;
        public static List<SdlPaymentType> PaymentTypes;
        public static List<SdlReservationStatus> ReservationStatuses;
        public static List<SdlImage> Images;
        public static List<SdhReservation> Reservations;
        public static List<Activity> ActivityLog;
        public static Dictionary<int, string> Currencies;
        public static bool CRSInterfaceActive;

        static PmsDatabase()
        {
            Reset();
        }

        /// <summary>
        /// Empties every table.
        /// </summary>
        public static void Reset()
        {
            Venues = new List<SdlVenueInfo>();
            Users = new List<SdlUser>();
            RateNames = new List<SdhRateName>();
            MonthRates = new List<SdhMonthRates.kRateVals>();
            Products = new List<SdhProduct>();
            ProductTypes = new List<SdhProductType>();
            Taxes = new List<SdlTaxInfo>();
            PaymentTypes = new List<SdlPaymentType>();
            ReservationStatuses = new List<SdlReservationStatus>();
            Images = new List<SdlImage>();
            Reservations = new List<SdhReservation>();
            ActivityLog = new List<Activity>();
            Currencies = new Dictionary<int, string>();
            CRSInterfaceActive = false;
        }

        public static T Copy<T>(T pRow)
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                BinaryFormatter lFormatter = new BinaryFormatter();
                lFormatter.Serialize(lStream, pRow);
                lStream.Position = 0;
                return (T)lFormatter.Deserialize(lStream);
            }
        }
    }
}
