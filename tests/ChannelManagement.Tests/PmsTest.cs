/*
 * Sets up shared state for the channel-management tests, which derive from PmsTest. The
 * constructor resets the in-memory PMS database and the cache, installs a new CRSService as
 * SdlCache.PMS2WEB and saves the venue, so every test starts from the same state. The helpers then
 * seed that state: channels go through the CRS upload call as serialized bytes, properties go
 * straight into the CRS lists, and rate names and month rates go into PmsDatabase. Parallel runs
 * are turned off because these stores are static and shared by all tests.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SdlUtils;
using SPMS2CRS;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ChannelManagement.Tests
{
    /// <summary>
    /// Each test starts with an empty PMS database, an empty cache and a new CRS.
    /// </summary>
    public abstract class PmsTest
    {
        /// <summary>
        /// Every helper writes to this venue, and every test reads back for it.
        /// </summary>
        protected const int VENUE = 7;
        protected const int OWN_WEBSITE = 10;
        protected const int BOOKING_COM = (int)SdlUtils.Enums.ChannelID.BookingCom;

        /// <summary>
        /// Crs is the same object as SdlCache.PMS2WEB, so tests can inspect what the code under
        /// test sent to the CRS.
        /// </summary>
        protected CRSService Crs;

        protected PmsTest()
        {
            // The reset and the clear run before the venue is saved, so no rows or cached values
            // from an earlier test remain.
            PmsDatabase.Reset();
            SdlCache.Clear();
            Crs = SdlCache.PMS2WEB = new CRSService();
            new SdlVenueInfo(VENUE) { Name = "Seaview Lodge" }.Save();
        }

        protected static byte[] ToBytes(object pData)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The BinaryFormatter output is returned as a byte array, which is the form
                // UploadVenueChannels takes.
                new BinaryFormatter().Serialize(ms, pData);
                return ms.ToArray();
            }
        }

        protected void AddChannel(int pChannelID, bool pOwnWebsite, string pName)
        {
            VenueChannelInfo lInfo = new VenueChannelInfo
            {
                mChannel = new SdlChannel { ChannelID = pChannelID, Name = pName, OwnWebsiteChannel = pOwnWebsite },
                mVenueChannel = new SdlVenueChannel { VenueID = VENUE, ChannelID = pChannelID, CurrencyNumber = 710 }
            };
            // The channel is stored through the CRS's own upload method rather than added to a
            // list, and its message out value is discarded.
            Crs.UploadVenueChannels(ToBytes(new[] { lInfo }), out string _);
        }

        protected void AddProperty(int pChannelPropertyID, string pHotelCode = null, int pChannelID = BOOKING_COM)
        {
            // The channel defaults to Booking.com and the hotel code to null unless the test gives
            // them.
            Crs.ChannelProperties.Add(new SPMS2CRS.SdlDB.BDCUploadStruct
            {
                VenueID = VENUE,
                ChannelProperty = new SPMS2CRS.ChannelProperty { ChannelPropertyID = pChannelPropertyID, VenueID = VENUE, ChannelID = pChannelID, PropertyName = "Seaview", HotelCode = pHotelCode, Status = "Open" }
            });
        }

        protected static void AddRateName(int pRateNameID, string pName, bool pIsPackage = false)
        {
            PmsDatabase.RateNames.Add(new SdlUtils.SdhRateName { RateNameID = pRateNameID, Name = pName, Description = pName + " rate", IsActive = true, IsPackage = pIsPackage });
        }

        /// <summary>
        /// A month of rates: the room type's (no product) or an extra product's.
        /// </summary>
        protected static SdhMonthRates.kRateVals AddMonthRate(int pRateNameID, DateTime pMonth, int pProductID = -1, int pRateType = 0, decimal pDayValue = 0)
        {
            // mProductTypeID is 1 for a room-type rate (pProductID -1) and 0 for an extra
            // product's rate. Every mAdult2 day slot gets pDayValue, so 900 fills each day of that
            // month, and the object is returned for the test to change further.
            SdhMonthRates.kRateVals lVals = new SdhMonthRates.kRateVals
            {
                mRateNameID = pRateNameID, mVenueID = VENUE, mMonth = pMonth.Month, mYear = pMonth.Year,
                mProductID = pProductID, mProductTypeID = pProductID < 0 ? 1 : 0, mRateType = pRateType, mIsActive = true
            };
            for (int i = 0; i < lVals.mAdult2.Count; i++)
                lVals.mAdult2[i] = pDayValue;
            PmsDatabase.MonthRates.Add(lVals);
            return lVals;
        }
    }
}
