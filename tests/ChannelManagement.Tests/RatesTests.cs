/*
 * Tests the Rates class for a venue with an own-website channel and Booking.com. The tests cover
 * which rate names a channel may be offered, which rates each channel has, uploading a rate setup
 * with its package extras, products and activity-log entry, sending one rate's months, and storing
 * the calendar display rates. The constructor seeds rate 11 "Standard" with a current-month rate
 * of 900. Tests add rate names, products and month rates in PmsDatabase, call Rates, then check
 * the CRS lists or read back through Rates. Package checks differ by channel: Booking.com allows 4
 * extras, Per Person or Sliding, while the own website allows 10, Per Person or Per Unit, and
 * needs an included-price text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using Xunit;

namespace ChannelManagement.Tests
{
    public class RatesTests : PmsTest
    {
        /// <summary>
        /// The channel property ID passed to Rates in the Booking.com upload test and the
        /// refused-extras theory.
        /// </summary>
        const int PROPERTY = 300;

        public RatesTests()
        {
            AddChannel(OWN_WEBSITE, true, "Own website");
            AddChannel(BOOKING_COM, false, "Booking.com");
            AddRateName(11, "Standard");
            AddMonthRate(11, DateTime.Now, pDayValue: 900);
        }

        static void AddExtras(int pRateNameID, int pCount, int pRateType = 0)
        {
            // Extras get product IDs 50, 51 and so on, each priced 80, with a current-month rate
            // under pRateNameID of type pRateType and day values left at 0.
            for (int i = 0; i < pCount; i++)
            {
                PmsDatabase.Products.Add(new SdhProduct { ProductID = 50 + i, Name = "Extra " + i, Description = "Extra " + i, IsActive = true, Price = 80 });
                AddMonthRate(pRateNameID, DateTime.Now, 50 + i, pRateType);
            }
        }

        static List<RatesSetup> OwnWebsiteSetup(int pRate1, string pText1)
        {
            // The own-website setup always has four slots. Slot 1 holds pRate1 with its text, slot
            // 2 holds rate 11, and slots 3 and 4 hold -1, the ID that the selection lists as
            // "<None>".
            return new List<RatesSetup>
            {
                new RatesSetup { PublictRateID = pRate1, IncludedPriceText = pText1 }, new RatesSetup { PublictRateID = 11 },
                new RatesSetup { PublictRateID = -1 }, new RatesSetup { PublictRateID = -1 }
            };
        }

        [Fact]
        public void GetChannelRateSelection_LeavesOutInactiveConferenceOnlyAndInvalidPackages()
        {
            AddRateName(12, "Old");
            // Index 1 is rate 12, because the constructor added rate 11 at index 0.
            PmsDatabase.RateNames[1].IsActive = false;
            AddRateName(13, "Conference");
            PmsDatabase.RateNames[2].ConfOnlyRate = true;
            AddRateName(14, "Dinner package", true);
            // Package 14's extra has a Single rate, which neither channel accepts. Package 15's
            // extra keeps rate type 0.
            AddMonthRate(14, DateTime.Now, pProductID: 50, pRateType: (int)RateType.Single);
            AddRateName(15, "Breakfast package", true);
            AddMonthRate(15, DateTime.Now, pProductID: 51);
            AddRateName(3, "Weekend Saver");

            var lSelection = new Rates(VENUE, BOOKING_COM).GetChannelRateSelection();

            // The result is "<None>" (-1), then 11, 15 and 3 in the order added, not by ID. Rate
            // 12 is inactive, rate 13 is conference-only and package 14 has an invalid extra, so
            // all three are left out. Both channels get the same list.
            Assert.Equal(new[] { -1, 11, 15, 3 }, lSelection.Select(S => S.ID));
            Assert.Equal(new[] { -1, 11, 15, 3 }, new Rates(VENUE, OWN_WEBSITE).GetChannelRateSelection().Select(S => S.ID));
            Assert.Equal("<None>", lSelection[0].Text);
        }

        [Fact]
        public void GetVenueChannelRates_OwnWebsiteOtaAndDefault()
        {
            var lOwn = Crs.VenueChannels.First(C => C.mChannel.ChannelID == OWN_WEBSITE).mVenueChannel;
            // The own-website channel's rate for slot 2 comes from RateNameID2 and
            // IncludedPriceText2 on its venue channel. Booking.com's rates come from its Rates
            // list.
            lOwn.RateNameID2 = 11;
            lOwn.IncludedPriceText2 = "Breakfast";
            Crs.VenueChannels.First(C => C.mChannel.ChannelID == BOOKING_COM).mVenueChannel.Rates =
                new List<SPMS2CRS.VenueChannelRatesStruct> { new() { RateNameID = 11 }, new() { RateNameID = 12 } };
            // The venue's default reservation rate is what a channel with no rates of its own,
            // here Connect, shows as its one rate.
            PmsDatabase.Venues[0].DefaultReservationRateNameID = 11;

            var lOwnRates = new Rates(VENUE, OWN_WEBSITE).GetVenueChannelRates();
            var lOtaRates = new Rates(VENUE, BOOKING_COM).GetVenueChannelRates();
            var lOtherRates = new Rates(VENUE, (int)ChannelID.Connect).GetVenueChannelRates();

            // The own website always returns four entries named "Rate 1" to "Rate 4", with -1
            // where no rate is set.
            Assert.Equal(new[] { "Rate 1", "Rate 2", "Rate 3", "Rate 4" }, lOwnRates.Select(R => R.RateName));
            Assert.Equal(new[] { -1, 11, -1, -1 }, lOwnRates.Select(R => R.PublictRateID));
            Assert.Equal("Breakfast", lOwnRates[1].IncludedPriceText);
            Assert.Equal(new[] { "Rate 1:11", "Rate 2:12" }, lOtaRates.Select(R => R.RateName + ":" + R.PublictRateID));
            Assert.Equal(new[] { "Rate 1:11" }, lOtherRates.Select(R => R.RateName + ":" + R.PublictRateID));
        }

        [Fact]
        public void UploadVenueChannelRates_Ota_SendsRatesPackageExtrasAndRateInfo()
        {
            AddRateName(14, "Dinner package", true);
            // Package 14 gets a room rate of 1500 and the extras 50 and 51. The tax covers product
            // type ID 0, the type that AddMonthRate gives an extra's rate, and the test expects
            // the extras under "Package Extras (Taxed)".
            AddMonthRate(14, DateTime.Now, pDayValue: 1500);
            AddExtras(14, 2);
            PmsDatabase.Taxes.Add(new SdlTaxInfo { TaxID = 1, mPercentage = 15, ProductTypeIDs = { 0 } });
            // Rate name 12 is already at the CRS for the channel but is not in the setup. After
            // the upload only 11 and 14 remain.
            Crs.RateNames.Add(new SPMS2CRS.SdhRateName { VenueID = VENUE, ChannelID = BOOKING_COM, RateNameID = 12 });
            var lSetup = new List<RatesSetup> { new RatesSetup { PublictRateID = 11 }, new RatesSetup { PublictRateID = 14 } };

            var lResponse = new Rates(VENUE, BOOKING_COM, PROPERTY).UploadVenueChannelRates(lSetup, 3);

            Assert.True(lResponse.Result, lResponse.MessageText);
            Assert.Equal(new[] { 11, 14 }, Crs.ChannelRateInfos.Where(R => R.ChannelPropertyID == PROPERTY).Select(R => R.RateNameID));
            // Index 1 is rate 14, the package.
            Assert.True(Crs.ChannelRateInfos[1].IsPackage);
            Assert.Equal(new[] { 11, 14 }, Crs.RateNames.Where(R => R.ChannelID == BOOKING_COM).Select(R => R.RateNameID).OrderBy(I => I));
            // The day value 1500 written to mAdult2 shows up in the CRS rate's mSharing.
            Assert.Equal(1500m, Crs.Rates.Single(R => R.mRateNameID == 14 && R.mProductID < 0).mSharing[0]);
            var lTaxedType = Crs.ProductTypes.Single(T => T.Type == "Package Extras (Taxed)");
            Assert.Equal(new[] { 50, 51 }, Crs.Products.Where(P => P.ProductTypeID == lTaxedType.ProductTypeID).Select(P => P.PMSProductID));
            Assert.Contains(PmsDatabase.ActivityLog, A => A.Text == "User successfully uploaded channel rates." && A.UserID == 3);
            // Reading back through GetVenueChannelRates gives the setup order.
            Assert.Equal(new[] { 11, 14 }, new Rates(VENUE, BOOKING_COM).GetVenueChannelRates().Select(R => R.PublictRateID));
        }

        [Fact]
        public void UploadVenueChannelRates_OwnWebsite_StoresTheFourRates()
        {
            AddRateName(14, "Dinner package", true);
            // Extra 50 has rate type 0, and the Transfer product 60 has a Per Unit rate, which the
            // own website accepts.
            AddExtras(14, 1);
            PmsDatabase.Products.Add(new SdhProduct { ProductID = 60, Name = "Transfer", Description = "Transfer", IsActive = true, Price = 200 });
            AddMonthRate(14, DateTime.Now, 60, (int)RateType.PerUnit);

            var lResponse = new Rates(VENUE, OWN_WEBSITE).UploadVenueChannelRates(OwnWebsiteSetup(14, "Dinner"), 3);

            Assert.True(lResponse.Result, lResponse.MessageText);
            var lRates = new Rates(VENUE, OWN_WEBSITE).GetVenueChannelRates();
            Assert.Equal(new[] { 14, 11, -1, -1 }, lRates.Select(R => R.PublictRateID));
            Assert.Equal("Dinner", lRates[0].IncludedPriceText);
            // Both package extras reach the CRS. Rate names 11 and 14 are stored from slots 1 and
            // 2, and the -1 slots add nothing.
            Assert.Equal(new[] { 50, 60 }, Crs.Products.Select(P => P.PMSProductID));
            Assert.Equal(new[] { 11, 14 }, Crs.RateNames.Select(R => R.RateNameID).OrderBy(I => I));
        }

        /// <summary>
        /// A Single rate type is refused on both channels, each with its own message. Five extras
        /// exceed Booking.com's 4, and eleven exceed the own website's 10. In every refused case no
        /// product reaches the CRS.
        /// </summary>
        [Theory]
        [InlineData(false, 1, (int)RateType.Single, "Rates for the extras must be a Per Person or Sliding rate")]
        [InlineData(false, 5, 0, "Maximum 4 extra products per package permitted")]
        [InlineData(true, 11, 0, "Maximum 10 extra products per package permitted")]
        [InlineData(true, 1, (int)RateType.Single, "Rates for the extras must be a Per Person or Per Unit rate")]
        public void UploadVenueChannelRates_RefusesInvalidPackageExtras(bool pOwnWebsite, int pExtras, int pRateType, string pMessage)
        {
            AddRateName(14, "Dinner package", true);
            AddExtras(14, pExtras, pRateType);
            var lSetup = pOwnWebsite ? OwnWebsiteSetup(14, "Dinner") : new List<RatesSetup> { new RatesSetup { PublictRateID = 14 } };

            var lResponse = new Rates(VENUE, pOwnWebsite ? OWN_WEBSITE : BOOKING_COM, PROPERTY).UploadVenueChannelRates(lSetup, 3);

            Assert.False(lResponse.Result);
            Assert.Contains(pMessage, lResponse.MessageText);
            Assert.Empty(Crs.Products);
        }

        [Fact]
        public void UploadVenueChannelRates_OwnWebsitePackageNeedsIncludedPriceText()
        {
            AddRateName(14, "Dinner package", true);

            // An empty included-price text for a package in slot 1 is refused, and the message
            // names the package.
            var lResponse = new Rates(VENUE, OWN_WEBSITE).UploadVenueChannelRates(OwnWebsiteSetup(14, ""), 3);

            Assert.False(lResponse.Result);
            Assert.Equal("Please Include a Description for 'Included in public rate' when a Package Rate is Selected, Dinner package !", lResponse.MessageText);
        }

        [Fact]
        public void UploadRate_SendsRateNameAndMonthsFromThisMonthOn()
        {
            // Last month is 700, the constructor's current month is 900 and next month is 1000.
            // Only the current month onward is sent, so slot 30, ordered by year*12+month, reads
            // 900 then 1000.
            AddMonthRate(11, DateTime.Now.AddMonths(-1), pDayValue: 700);
            AddMonthRate(11, DateTime.Now.AddMonths(1), pDayValue: 1000);

            Assert.True(new Rates(VENUE, BOOKING_COM).UploadRate(11));

            Assert.Equal("Standard", Crs.RateNames.Single().Name);
            Assert.Equal(new[] { 900m, 1000m }, Crs.Rates.OrderBy(R => R.mYear * 12 + R.mMonth).Select(R => R.mSharing[30]));
        }

        [Fact]
        public void UploadPackageProducts_SendsNewAndChangedExtrasOnly()
        {
            AddExtras(14, 1);
            var lRates = new Rates(VENUE, OWN_WEBSITE);

            // The first call creates the CRS product. A second call with nothing changed adds no
            // second product.
            Assert.True(lRates.UploadPackageProducts(new List<int> { 50 }, OWN_WEBSITE, OWN_WEBSITE).Result);
            int lCRSProductID = lRates.loadProductsFromWeb().Single().ProductID;
            Assert.True(lRates.UploadPackageProducts(new List<int> { 50 }, OWN_WEBSITE, OWN_WEBSITE).Result);
            Assert.Single(Crs.Products);

            PmsDatabase.Products[0].Description = "Three course dinner";
            // After the PMS description changes and the cache is cleared, the upload updates the
            // existing CRS product, which keeps its ID.
            SdlCache.Clear();
            lRates.UploadPackageProducts(new List<int> { 50 }, OWN_WEBSITE, OWN_WEBSITE);

            var lProduct = lRates.loadProductsFromWeb().Single();
            Assert.Equal(lCRSProductID, lProduct.ProductID);
            Assert.Equal("Three course dinner", lProduct.Description);
            // No tax is set up here, so the extra's type is "Package Extras" rather than the taxed
            // type.
            Assert.Equal("Package Extras", Crs.ProductTypes.Single(T => T.ProductTypeID == lProduct.ProductTypeID).Type);
        }

        [Fact]
        public void UpdateCalendarDisplayRates_KeepsAtMostTwoAndClearsOnEmpty()
        {
            // IDs are stored comma-joined in both the saved venue and SdlCache.ActiveVenue. A
            // third ID is dropped, and an empty list stores "".
            Rates.UpdateCalendarDisplayRates(new List<int> { 11, 12 }, 3);
            Assert.Equal("11,12", new SdlVenueInfo(VENUE).CalendarDisplay);
            Assert.Equal("11,12", SdlCache.ActiveVenue.CalendarDisplay);

            Rates.UpdateCalendarDisplayRates(new List<int> { 11, 12, 13 }, 3);
            Assert.Equal("11,12", new SdlVenueInfo(VENUE).CalendarDisplay);

            Rates.UpdateCalendarDisplayRates(new List<int>(), 3);
            Assert.Equal("", SdlCache.ActiveVenue.CalendarDisplay);
        }
    }
}
