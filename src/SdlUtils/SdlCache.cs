/*
 * Keeps the PMS's lookup tables in static fields, each filled from PmsDatabase on first read and
 * kept until Clear drops it. It also holds the CRS service object that every upload and download
 * in ChannelManagement goes through, the active venue, and helper checks built on the cached
 * lists. Data changed in PmsDatabase after a list is filled is not seen through the cache until
 * Clear runs.
 */
using System.Collections.Generic;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// The PMS's in-process cache of its database tables: each list loads on first use.
    /// </summary>
    public static class SdlCache
    {
        private static List<SdhRateName> mRateNames;
        private static List<SdhProduct> mProducts;
        private static List<SdhProductType> mProductTypes;
        private static List<SdlReservationStatus> mReservationStatuses;
        private static List<SdlPaymentType> mPaymentTypes;
        private static List<SdlUser> mUsers;
        private static SdlVenueInfo mActiveVenue;

        /// <summary>
        /// Settable, so another CRSService instance can be put in place for all CRS calls.
        /// </summary>
        public static SPMS2CRS.CRSService PMS2WEB { get; set; } = new SPMS2CRS.CRSService();

        public static SdlVenueInfo ActiveVenueFromDB
        {
            // Returns the first venue in the table, built anew on each read, or null when there is
            // none.
            get { return PmsDatabase.Venues.Count > 0 ? new SdlVenueInfo(PmsDatabase.Venues[0].VenueID) : null; }
        }

        public static SdlVenueInfo ActiveVenue
        {
            // A null result is not remembered, so with no venues each read queries the table
            // again.
            get { return mActiveVenue ?? (mActiveVenue = ActiveVenueFromDB); }
            set { mActiveVenue = value; }
        }

        public static List<SdhRateName> RateNames
        {
            get { return mRateNames ?? (mRateNames = SdhRateNames.LoadAll()); }
        }

        public static List<SdhProduct> Products
        {
            get { return mProducts ?? (mProducts = PmsDatabase.Copy(PmsDatabase.Products)); }
        }

        public static List<SdhProductType> ProductTypes
        {
            get { return mProductTypes ?? (mProductTypes = PmsDatabase.Copy(PmsDatabase.ProductTypes)); }
        }

        public static List<SdlReservationStatus> ReservationStatuses
        {
            get { return mReservationStatuses ?? (mReservationStatuses = PmsDatabase.Copy(PmsDatabase.ReservationStatuses)); }
        }

        public static List<SdlPaymentType> PaymentTypes
        {
            get { return mPaymentTypes ?? (mPaymentTypes = PmsDatabase.Copy(PmsDatabase.PaymentTypes)); }
        }

        public static List<SdlUser> Users
        {
            get { return mUsers ?? (mUsers = SdlUsers.LoadAll()); }
            set { mUsers = value; }
        }

        public static SdlInterfaces Interfaces
        {
            // Built on each read from the live flag rather than cached, so Clear has no effect on
            // it.
            get { return new SdlInterfaces { CRSSync = PmsDatabase.CRSInterfaceActive }; }
        }

        public static SdlCurrencyCodes CurrencyCodes { get; } = new SdlCurrencyCodes();

        /// <summary>
        /// Drops every cached list, so that each loads again from the database.
        /// </summary>
        public static void Clear()
        {
            // The active venue is reset too, including one set through the setter.
            mRateNames = null;
            mProducts = null;
            mProductTypes = null;
            mReservationStatuses = null;
            mPaymentTypes = null;
            mUsers = null;
            mActiveVenue = null;
        }

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        public static bool IsAccommodation(int pProductID)
        {
            SdhProduct lProduct = Products.Find(P => P.ProductID == pProductID);
            // Returns false for an unknown product, or for one whose product type is not in the
            // cache, since a null type never equals RoomType.
            return lProduct != null && GetProductType(lProduct.ProductTypeID)?.ProductTypeType == ProductTypeTypes.RoomType;
        }

        public static bool IsNonAccommodation(int pProductID)
        {
            // Unknown products count as neither accommodation nor non-accommodation.
            return Products.Exists(P => P.ProductID == pProductID) && !IsAccommodation(pProductID);
        }

        /// <summary>
        /// Online channels pass rate rules on to an OTA, which must be told when a rule stops.
        /// </summary>
        public static bool IsOnlineChannel(int pChannelID)
        {
            // Connect (3), and any channel ID outside ChannelID such as 10, are not online.
            return pChannelID == (int)ChannelID.BookingCom || pChannelID == (int)ChannelID.AirBNB;
        }

        public static bool GetRateIsPackage(int pRateNameID)
        {
            // Uses the cached rate names, unlike the SdhRateNames lookups, so a newly added rate
            // name reads false until Clear runs.
            SdhRateName lRateName = RateNames.Find(R => R.RateNameID == pRateNameID);
            return lRateName != null && lRateName.IsPackage;
        }

        public static SdlTaxInfo GetTaxInfo(int pTaxID)
        {
            return PmsDatabase.Copy(PmsDatabase.Taxes).Find(T => T.TaxID == pTaxID);
        }

        public static int GetDefaultTaxID()
        {
            // Returns -1 when no tax exists; otherwise the first tax in table order.
            return PmsDatabase.Taxes.Count > 0 ? PmsDatabase.Taxes[0].TaxID : -1;
        }

        public static SdlUser GetUserFromUserID(int pUserID)
        {
            return Users.Find(U => U.UserID == pUserID);
        }

        public static SdhProductType GetProductType(int pProductTypeID)
        {
            return ProductTypes.Find(P => P.ProductTypeID == pProductTypeID);
        }
    }
}
