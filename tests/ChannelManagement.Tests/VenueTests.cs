/*
 * xUnit tests that drive Venue's channel-manager operations against the PmsDatabase and Crs fakes
 * exposed by the PmsTest base. Each test seeds those fakes, calls one Venue method, then checks
 * the returned response and what was written on the CRS side or back into the PMS. xUnit builds a
 * new VenueTests instance for every test, so the constructor's channel setup runs before each one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using Xunit;

namespace ChannelManagement.Tests
{
    public class VenueTests : PmsTest
    {
        public VenueTests()
        {
            // Both channels are registered before any test runs, so every test can send to either
            // of them.
            AddChannel(OWN_WEBSITE, true, "Own website");
            AddChannel(BOOKING_COM, false, "Booking.com");
        }

        [Fact]
        public void GetVenueChannelsRates_ListsEachRateWithItsChannels()
        {
            AddRateName(11, "Standard");
            AddRateName(14, "Dinner package", true);
            // Rate 12 in this display list has no rate name and was never uploaded, and the
            // expected result leaves it out.
            PmsDatabase.Venues[0].CalendarDisplay = "12,14,11";
            new Rates(VENUE, OWN_WEBSITE).UploadRateName(11);
            new Rates(VENUE, BOOKING_COM).UploadRateName(11);
            new Rates(VENUE, BOOKING_COM).UploadRateName(14);

            var lRates = new Venue(VENUE, OWN_WEBSITE).GetVenueChannelsRates();

            // Rate 11 was uploaded to both channels, so its channel names are joined with ", ".
            // Rate 14 went only to Booking.com. IsPackage comes from the third argument of
            // AddRateName.
            Assert.Equal(new[] { "11:Standard:Own website, Booking.com:False", "14:Dinner package:Booking.com:True" },
                lRates.Select(R => R.RateNameID + ":" + R.RateName + ":" + R.Channels + ":" + R.IsPackage));
            Assert.Equal("Dinner package rate", lRates[1].RateDescription);
            // Display is checked per rate, in the same order as the expected strings above.
            Assert.Equal(new[] { false, true }, lRates.Select(R => R.Display));
        }

        [Fact]
        public void UploadVenueDetails_SendsVenueRoomsColoursTaxAndLogo()
        {
            PmsDatabase.CRSInterfaceActive = true;
            // Only product type 1 is registered as an active room type.
            PmsDatabase.ProductTypes.Add(new SdhProductType { ProductTypeID = 1, ProductTypeType = ProductTypeTypes.RoomType, IsActive = true });
            // Of the four products, 3 is hidden and 4 belongs to the unregistered type 9. That
            // leaves products 1 and 2, so the expected Rooms count is 2.
            PmsDatabase.Products.Add(new SdhProduct { ProductID = 1, ProductTypeID = 1, IsActive = true });
            PmsDatabase.Products.Add(new SdhProduct { ProductID = 2, ProductTypeID = 1, IsActive = true });
            PmsDatabase.Products.Add(new SdhProduct { ProductID = 3, ProductTypeID = 1, IsActive = true, IsHidden = true });
            PmsDatabase.Products.Add(new SdhProduct { ProductID = 4, ProductTypeID = 9, IsActive = true });
            // Status 1's colours are expected on the CRS venue as "#FF0000" and "#FFFFFF".
            PmsDatabase.ReservationStatuses.Add(new SdlReservationStatus { ReservationStatusID = 1, FontColor = Color.Red, FillColor = Color.White });
            PmsDatabase.Taxes.Add(new SdlTaxInfo { TaxID = 4, mPercentage = 15 });
            // The 20-pixel width of this logo is checked again on the uploaded venue's LogoImage.
            PmsDatabase.Images.Add(new SdlImage { ImageID = 8, Image = new Bitmap(20, 10) });
            SdlVenueInfo lVenue = new SdlVenueInfo(VENUE) { VATRegNo = "4001", LogoImageID = 8 };
            lVenue.Location.Add("Coast");

            var lResponse = new Venue(VENUE, OWN_WEBSITE).UploadVenueDetails(lVenue, 3);

            Assert.True(lResponse.Result);
            Assert.Equal("Venue details uploaded successfully !", lResponse.MessageText);
            var lCRSVenue = Crs.Venues.Single();
            Assert.Equal(new object[] { "Seaview Lodge", 2, 15f, "#FF0000", "#FFFFFF", "Coast" },
                new object[] { lCRSVenue.Name, lCRSVenue.Rooms, lCRSVenue.TaxPercentage, lCRSVenue.ConfirmedStatusFontColour, lCRSVenue.ConfirmedStatusFillColour, lCRSVenue.Location[0] });
            Assert.Equal(20, lCRSVenue.LogoImage.Width);
            Assert.Single(Crs.Images);
            // A fresh SdlVenueInfo reads the venue back, which shows that the upload switched the
            // venue's CRSActive flag on.
            Assert.True(new SdlVenueInfo(VENUE).CRSActive);

            // Setting the logo ID to 0 and uploading again removes the earlier image from
            // Crs.Images.
            lVenue.LogoImageID = 0;
            new Venue(VENUE, OWN_WEBSITE).UploadVenueDetails(lVenue, 3);
            Assert.Empty(Crs.Images);
        }

        [Fact]
        public void UploadVenueDetails_WithTheCRSInterfaceOffSaysSo()
        {
            // CRSInterfaceActive is not set in this test, so the upload is expected to be refused
            // with the inactive message.
            var lResponse = new Venue(VENUE, OWN_WEBSITE).UploadVenueDetails(new SdlVenueInfo(VENUE), 3);

            Assert.False(lResponse.Result);
            Assert.Equal("Could not upload venue details, CRS is Inactive, please try again !", lResponse.MessageText);
        }

        [Fact]
        public void UploadVenueChannels_SendsCommissionAndCurrency()
        {
            // Currency 840 is given the symbol "$". The test expects that symbol to be stored with
            // the currency number on the venue channel.
            PmsDatabase.Currencies[840] = "$";
            var lModel = new UploadVenueChannelModel { ChannelID = BOOKING_COM, CommDeducted = true, SaveComms = true, CommPerc = 15, CurrencyNumber = 840 };

            Assert.True(new Venue(VENUE, BOOKING_COM).UploadVenueChannels(new List<UploadVenueChannelModel> { lModel }, 3).Result);

            var lChannel = VenueChannels.GetVenueChannels(VENUE).Single(C => C.mChannel.ChannelID == BOOKING_COM);
            Assert.True(lChannel.mChannel.CommissionDeducted);
            Assert.Equal(new object[] { true, 15f, 840, "$" },
                new object[] { lChannel.mVenueChannel.SaveComms, lChannel.mVenueChannel.CommissionPerc, lChannel.mVenueChannel.CurrencyNumber, lChannel.mVenueChannel.CurrencySymbol });
        }

        [Fact]
        public void UploadReservations_ReplacesTheCRSCopiesWithEveryPMSReservation()
        {
            // The CRS starts with reservation 99, which the PMS does not have. After the upload
            // only PMS reservations 1 and 2 are expected.
            Crs.Reservations.Add(new SPMS2CRS.SdlReservation { ReservationID = 99, VenueID = VENUE, CRSID = 1 });
            PmsDatabase.Reservations.Add(new SdhReservation { ReservationID = 1, ResNumber = "R1", CRSID = 1 });
            // Reservation 2 has no CRSID yet. After the upload it must carry the ID the CRS copy
            // holds, and no reservation may be left with -1.
            PmsDatabase.Reservations.Add(new SdhReservation { ReservationID = 2, ResNumber = "R2", WebResNumber = "HM42", ChannelPropertyID = 300 });

            var lResponse = new Venue(VENUE, OWN_WEBSITE).UploadReservations(3);

            Assert.Equal("Reservations updated successfully.", lResponse.MessageText);
            Assert.Equal(new[] { 1, 2 }, Crs.Reservations.Select(R => R.ReservationID));
            Assert.Equal(Crs.Reservations.Select(R => R.CRSID), PmsDatabase.Reservations.Select(R => R.CRSID));
            Assert.DoesNotContain(-1, PmsDatabase.Reservations.Select(R => R.CRSID));
            Assert.Equal("HM42", Crs.Reservations[1].WebResNumber);
        }

        [Fact]
        public void DeleteVenueInfoFromInternet_RemovesTheVenueOrSaysItCouldNot()
        {
            // A Venue built for ID 8 is expected to get the refusal response.
            var lRefused = new Venue(8, OWN_WEBSITE).DeleteVenueInfoFromInternet(3);
            Assert.False(lRefused.Result);
            Assert.Equal("The venue could not be removed from the internet.", lRefused.MessageText);

            // CRSActive is switched on first so the test can see that a successful delete switches
            // it off again.
            new SdlVenueInfo(VENUE).UpdateCRSActive(true);
            var lResponse = new Venue(VENUE, OWN_WEBSITE).DeleteVenueInfoFromInternet(3);

            Assert.True(lResponse.Result);
            Assert.StartsWith("The venue information has been removed from the internet.", lResponse.MessageText);
            Assert.Empty(Crs.VenueChannels);
            Assert.False(new SdlVenueInfo(VENUE).CRSActive);
        }
    }
}
