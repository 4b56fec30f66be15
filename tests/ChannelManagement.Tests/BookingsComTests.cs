/*
 * Tests the Booking.com side of BookingsCom against property 300, which the constructor registers
 * under hotel code H-1001; the assertions expect it to be named Seaview. Each test sets up PMS
 * rows through PmsDatabase or CRS rows through Crs, calls one BookingsCom method and compares its
 * result, its out message or the property held by the CRS. Several tests use 301 as an ID that
 * belongs to no Booking.com property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChannelManagement.Channels;
using SdlUtils;
using SdlUtils.Enums;
using Xunit;

namespace ChannelManagement.Tests
{
    public class BookingsComTests : PmsTest
    {
        const int PROPERTY = 300;

        public BookingsComTests()
        {
            AddChannel(BOOKING_COM, false, "Booking.com");
            AddProperty(PROPERTY, "H-1001");
        }

        [Fact]
        public void PullHotel_ReturnsTheHeldPropertyOrTheCRSMessage()
        {
            var lProperty = BookingsCom.PullHotel(VENUE, PROPERTY, "H-1001", out string lMessage);
            Assert.Equal(new object[] { PROPERTY, "Seaview" }, new object[] { lProperty.ChannelPropertyID, lProperty.PropertyName });

            // The test reads HotelCode without checking for null, so an unknown code is expected
            // to give an empty result plus the CRS message, not null.
            lProperty = BookingsCom.PullHotel(VENUE, PROPERTY, "H-404", out lMessage);
            Assert.Null(lProperty.HotelCode);
            Assert.Equal("Hotel code H-404 is not known", lMessage);
        }

        [Fact]
        public void Promotions_UploadedReadBack()
        {
            var lPromotion = new BDCPromotion { VenueID = VENUE, ChannelPropertyID = PROPERTY, Name = "Early bird", DiscountPercentage = 10, FromDate = new DateTime(2027, 1, 1), ToDate = new DateTime(2027, 3, 31), IsActive = true };

            Assert.True(BookingsCom.UploadBDCPromotions(new List<BDCPromotion> { lPromotion }, out string _));

            var lRead = BookingsCom.GetBDCPromotions(VENUE, PROPERTY).Single();
            Assert.Equal(new object[] { "Early bird", 10m, new DateTime(2027, 3, 31) }, new object[] { lRead.Name, lRead.DiscountPercentage, lRead.ToDate });
            // The promotion was sent with PromotionID 0, so a positive ID shows that the upload
            // assigned one.
            Assert.True(lRead.PromotionID > 0);
        }

        [Fact]
        public void Opportunities_UploadAgainUpdates()
        {
            Assert.True(BookingsCom.UploadOpportunity(new BDCOpportunity { VenueID = VENUE, ChannelPropertyID = PROPERTY, Title = "Add free WiFi", Status = "Open" }, out string _));
            var lOpportunity = BookingsCom.GetBDCOpportunities(VENUE, PROPERTY).Single();

            // Single() in the final assertion shows that re-uploading the read-back opportunity
            // updates it instead of adding a second one.
            lOpportunity.Status = "Implemented";
            Assert.True(BookingsCom.UploadOpportunity(lOpportunity, out string _));

            Assert.Equal("Implemented", BookingsCom.GetBDCOpportunities(VENUE, PROPERTY).Single().Status);
        }

        [Fact]
        public void CAPIHotelCodeAndStatus_AnsweredFromTheProperty()
        {
            // CAPIAuthorised is set directly on the held property; property 301 is not held, so it
            // reads false.
            Crs.ChannelProperties[0].ChannelProperty.CAPIAuthorised = true;

            Assert.True(BookingsCom.GetCAPIAuthorised(VENUE, BOOKING_COM, PROPERTY));
            Assert.False(BookingsCom.GetCAPIAuthorised(VENUE, BOOKING_COM, 301));
            Assert.Equal("H-1001", BookingsCom.GetHotelCode(PROPERTY));
            // The status argument is compared with the property's own status: "Open" matches and
            // yields "Seaview is Open", "Closed" does not.
            Assert.True(BookingsCom.CheckBookingComVenueStatus(PROPERTY, "Open", out string lMessage));
            Assert.Equal("Seaview is Open", lMessage);
            Assert.False(BookingsCom.CheckBookingComVenueStatus(PROPERTY, "Closed", out lMessage));
        }

        [Fact]
        public void UploadChannelRoomTypeInfo_SendsPropertyInterfaceUserAndPaymentTypes()
        {
            PmsDatabase.Users.Add(new SdlUser { UserID = 5, Firstname = "Ann", Lastname = "Lee" });
            PmsDatabase.PaymentTypes.Add(new SdlPaymentType { Name = "Visa", IsActive = true, DispSelection = true });
            // Cheque is active but not marked DispSelection, and the expected payment list is just
            // "Visa", so only types with both flags are sent.
            PmsDatabase.PaymentTypes.Add(new SdlPaymentType { Name = "Cheque", IsActive = true });
            var lProperty = new Classes.ChannelProperty { ChannelPropertyID = PROPERTY, VenueID = VENUE, ChannelID = BOOKING_COM, PropertyName = "Seaview Lodge" };

            // lMessage is the failure text shown if the upload is refused.
            Assert.True(BookingsCom.UploadChannelRoomTypeInfo(lProperty, 5, out string lMessage), lMessage);

            var lHeld = Crs.ChannelProperties.Single();
            Assert.Equal(new object[] { "Seaview Lodge", "Ann", "Lee", "Visa" },
                new object[] { lHeld.ChannelProperty.PropertyName, lHeld.GeneralFirstname, lHeld.GeneralLastname, string.Join(",", lHeld.PaymentTypes) });
        }

        [Fact]
        public void UploadChannelRoomTypeInfo_ChecksInterfaceUserAndPropertyName()
        {
            var lProperty = new Classes.ChannelProperty { ChannelPropertyID = PROPERTY, VenueID = VENUE, ChannelID = BOOKING_COM };
            Assert.False(BookingsCom.UploadChannelRoomTypeInfo(lProperty, -1, out string lMessage));
            // An interface user ID of -1 counts as not specified. Every missing item gets its own
            // line, then a blank line and the closing request.
            Assert.Equal("Interface user not Specified\nProperty name not Specified\n\nPlease update these details and try again", lMessage);

            // User 5 has not been added yet, so the ID is given but cannot be found.
            Assert.False(BookingsCom.UploadChannelRoomTypeInfo(lProperty, 5, out lMessage));
            Assert.StartsWith("Interface user not found\n", lMessage);

            PmsDatabase.Users.Add(new SdlUser { UserID = 5, Firstname = "Ann" });
            lProperty.PropertyName = "Seaview Lodge";
            // The user now exists but has no last name. Seaview is still the held name afterwards,
            // so a refused upload sends nothing to the CRS.
            Assert.False(BookingsCom.UploadChannelRoomTypeInfo(lProperty, 5, out lMessage));
            Assert.StartsWith("Interface user last name not Specified\n", lMessage);
            Assert.Equal("Seaview", Crs.ChannelProperties.Single().ChannelProperty.PropertyName);
        }

        [Fact]
        public void UploadBookingComRateInfo_RefusedWithoutRates()
        {
            Assert.False(BookingsCom.UploadBookingComRateInfo(PROPERTY, out string lMessage));
            Assert.Equal("No rates uploaded for channel property 300", lMessage);

            AddRateName(11, "Standard");
            // Uploading one rate setup that points at rate name 11 is enough for the second call
            // to succeed.
            new Rates(VENUE, BOOKING_COM, PROPERTY).UploadVenueChannelRates(new List<SdlUtils.Structs.RatesSetup> { new() { PublictRateID = 11 } }, 3);

            Assert.True(BookingsCom.UploadBookingComRateInfo(PROPERTY, out lMessage));
        }

        [Fact]
        public void GetChannelProperties_ForTheVenueAndChannel()
        {
            // Property 301 belongs to the Airbnb channel, so only 300 is returned for Booking.com.
            AddProperty(301, pChannelID: (int)ChannelID.AirBNB);

            Assert.Equal(new[] { PROPERTY }, BookingsCom.GetChannelProperties(VENUE, BOOKING_COM).Select(P => P.ChannelPropertyID));
        }

        [Fact]
        public void GetPolicySetups_NamesRatesAndRoomTypes()
        {
            AddRateName(11, "Standard");
            PmsDatabase.ProductTypes.Add(new SdhProductType { ProductTypeID = 1, Name = "Double" });
            // The policy setup joins the CRS rate info and room type for property 300 with the PMS
            // names of rate 11 and product type 1.
            Crs.ChannelRateInfos.Add(new SPMS2CRS.SdlVenueChannel.ChannelManagerRateInfo { VenueID = VENUE, ChannelID = BOOKING_COM, ChannelPropertyID = PROPERTY, RateNameID = 11 });
            Crs.RoomTypes.Add(new SPMS2CRS.SdlRoomType { VenueID = VENUE, ChannelPropertyID = PROPERTY, ProductTypeID = 1 });

            var lPolicy = BookingsCom.GetPolicySetups(VENUE, PROPERTY).Single();

            Assert.Equal(new object[] { 11, "Standard", 1, "Double" }, new object[] { lPolicy.RateNameID, lPolicy.RateName, lPolicy.ProductTypeID, lPolicy.ProductTypeName });
        }
    }
}
