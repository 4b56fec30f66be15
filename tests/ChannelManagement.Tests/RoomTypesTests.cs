/*
 * Tests the BookingsCom calls for room types, gallery images and room-type matching against the
 * in-memory CRS. The constructor adds Booking.com, property 300, room types 1 "Double" and 2
 * "Suite" with one room product each, and product type 3, which is not a room type. Details builds
 * a room-type form with one 400-pixel-wide picture and three empty image slots. Tests upload
 * through BookingsCom and read back through GetRoomTypes, GetGalleryImages or GetRoomTypeMatch.
 * They check the stored fields, how images are scaled and padded, and which PMS room types are
 * left unmatched.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ChannelManagement.Channels;
using ChannelManagement.Classes;
using SdlUtils;
using SdlUtils.Enums;
using SPMS2CRS;
using Xunit;

namespace ChannelManagement.Tests
{
    public class RoomTypesTests : PmsTest
    {
        const int PROPERTY = 300;

        public RoomTypesTests()
        {
            AddChannel(BOOKING_COM, false, "Booking.com");
            AddProperty(PROPERTY);
            AddRoomType(1, "Double");
            AddRoomType(2, "Suite");
            PmsDatabase.ProductTypes.Add(new SdhProductType { ProductTypeID = 3, Name = "Breakfast", IsActive = true });
        }

        static void AddRoomType(int pProductTypeID, string pName, bool pIs24Hours = true, bool pWithRoom = true)
        {
            // The room product's ID is ten times the type ID. pWithRoom false leaves the type with
            // no room, and pIs24Hours false makes it a non-24-hour type.
            PmsDatabase.ProductTypes.Add(new SdhProductType { ProductTypeID = pProductTypeID, Name = pName, Description = pName + " room", MaxPax = 2, IsActive = true, ProductTypeType = ProductTypeTypes.RoomType, Is24Hours = pIs24Hours });
            if (pWithRoom)
                PmsDatabase.Products.Add(new SdhProduct { ProductID = 10 * pProductTypeID, ProductTypeID = pProductTypeID, IsActive = true });
        }

        static string Picture(int pWidth)
        {
            // Encodes a blank bitmap 100 pixels high with the given width. Tests read the width
            // back to see whether an image was scaled.
            return new Bitmap(pWidth, 100).ToBase64String();
        }

        static BookingsCom.BookingComRoomTypeDetails Details(int pProductTypeID, int pRoomCount)
        {
            // RoomCount decides whether the type is kept at the CRS: the first test sends Suite
            // with 0 and sees it removed.
            return new BookingsCom.BookingComRoomTypeDetails
            {
                ProductTypeID = pProductTypeID, RoomCount = pRoomCount, ChannelTypeName = "Double Room", RoomType = 7, MaxGuests = 3,
                Facilities = new List<WebRoomType.RoomTypeFacility> { new() { Name = "WiFi" } },
                BedSetups = new List<WebRoomType.RoomTypeBedSetup> { new() { BedType = "Queen", Quantity = 1 } },
                Images = new List<ChannelManagementStructs.ImageStruct> { new() { Base64Image = Picture(400), BDCTagID = 12 }, new(), new(), new() }
            };
        }

        [Fact]
        public void UploadRoomTypes_ThenGetRoomTypesShowsThem()
        {
            Crs.RoomTypes.Add(new SdlRoomType { VenueID = VENUE, ChannelPropertyID = PROPERTY, ProductTypeID = 2 });

            // Suite is already at the CRS but is sent with RoomCount 0, so afterwards only Double
            // (1) is stored.
            var lResponse = BookingsCom.UploadRoomTypes(new List<BookingsCom.BookingComRoomTypeDetails> { Details(1, 2), Details(2, 0) }, VENUE, PROPERTY, BOOKING_COM);

            Assert.True(lResponse.Result, lResponse.MessageText);
            Assert.Equal(new[] { 1 }, Crs.RoomTypes.Select(R => R.ProductTypeID));
            var lRoomTypes = BookingsCom.GetRoomTypes(VENUE, BOOKING_COM);
            // GetRoomTypes still lists Suite from the PMS, with channel type name "" and four
            // image slots.
            Assert.Equal(new[] { "Double", "Suite" }, lRoomTypes.Select(R => R.Name));
            var lDouble = lRoomTypes[0];
            Assert.Equal(new object[] { "Double Room", 7, 3, "Double room", "WiFi", "Queen" },
                new object[] { lDouble.ChannelTypeName, lDouble.RoomType, lDouble.MaxGuests, lDouble.Description, lDouble.Facilities.Single().Name, lDouble.BedSetups.Single().BedType });
            Assert.Equal(12, lDouble.Images[0].BDCTagID);
            // The 400-pixel picture comes back 150 pixels wide, and the three empty slots stay
            // null.
            Assert.Equal(150, lDouble.Images[0].Base64Image.Base64StringToBitmap().Width);
            Assert.Equal(new string[] { null, null, null }, lDouble.Images.Skip(1).Select(I => I.Base64Image));
            Assert.Equal(new object[] { "", 4 }, new object[] { lRoomTypes[1].ChannelTypeName, lRoomTypes[1].Images.Count });
        }

        [Fact]
        public void GalleryImages_UploadedReadBackPaddedTo16()
        {
            // The empty middle image is skipped: the gallery reads back tags 4 and 5, then padding
            // with tag -1 up to 16 entries.
            var lImages = new List<ChannelManagementStructs.ImageStruct>
            {
                new() { Base64Image = Picture(300), BDCTagID = 4, IsMain = true }, new() { Base64Image = "" }, new() { Base64Image = Picture(200), BDCTagID = 5 }
            };

            Assert.True(BookingsCom.UploadGalleryImages(lImages, VENUE, PROPERTY, 3, false, out string _));

            var lGallery = BookingsCom.GetGalleryImages(VENUE, PROPERTY);
            Assert.Equal(16, lGallery.Count);
            Assert.Equal(new[] { 4, 5, -1 }, lGallery.Take(3).Select(I => I.BDCTagID));
            // The 300-pixel gallery picture keeps its width, unlike a room-type picture, and its
            // IsMain flag survives.
            Assert.Equal(300, lGallery[0].Base64Image.Base64StringToBitmap().Width);
            Assert.True(lGallery[0].IsMain);
        }

        [Fact]
        public void UploadGalleryImages_PushToBookingComSendsThePropertyAfterTheUserChecks()
        {
            var lImages = new List<ChannelManagementStructs.ImageStruct> { new() { Base64Image = Picture(300) } };
            // Pushing to Booking.com needs an interface user on the venue, so the first call
            // fails.
            Assert.False(BookingsCom.UploadGalleryImages(lImages, VENUE, PROPERTY, 3, true, out string lMessage));
            Assert.StartsWith("Interface user not Specified", lMessage);

            PmsDatabase.Users.Add(new SdlUser { UserID = 5, Firstname = "Ann", Lastname = "Lee" });
            SdlCache.ActiveVenue.InterfaceUserID = 5;
            Assert.True(BookingsCom.UploadGalleryImages(lImages, VENUE, PROPERTY, 3, true, out lMessage), lMessage);

            // The interface user's first and last names are written into the property's general
            // contact fields.
            Assert.Equal("Ann Lee", Crs.ChannelProperties.Single().GeneralFirstname + " " + Crs.ChannelProperties.Single().GeneralLastname);
        }

        [Fact]
        public void GetRoomTypeMatch_MatchesByRoomCodeAndListsTheUnmatched()
        {
            // Hourly is not a 24-hour type, Family is a plain room type, and Closed wing has no
            // room. Property 301 is added for Suite.
            AddRoomType(4, "Hourly", pIs24Hours: false);
            AddRoomType(5, "Family");
            AddRoomType(6, "Closed wing", pWithRoom: false);
            AddProperty(301);
            BookingsCom.UploadRoomTypes(new List<BookingsCom.BookingComRoomTypeDetails> { Details(1, 2) }, VENUE, PROPERTY, BOOKING_COM);
            BookingsCom.UploadRoomTypes(new List<BookingsCom.BookingComRoomTypeDetails> { Details(2, 1) }, VENUE, 301, BOOKING_COM);
            string lCode = Rooms.GetWebRoomTypes(VENUE).Single(R => R.ProductTypeID == 1).BookingComRoomCode;
            // Double is uploaded again after its room code is read. The match below still finds it
            // by that code, so the code stays the same across uploads.
            BookingsCom.UploadRoomTypes(new List<BookingsCom.BookingComRoomTypeDetails> { Details(1, 2) }, VENUE, PROPERTY, BOOKING_COM);
            var lChannelRoomTypes = new List<WebRoomType> { new() { BookingComRoomCode = "XYZ" }, new() { BookingComRoomCode = lCode } };

            var lMatch = BookingsCom.GetRoomTypeMatch(lChannelRoomTypes, VENUE, BOOKING_COM, PROPERTY);

            // "XYZ" matches nothing and gets 0, while lCode matches Double (1). Suite, uploaded
            // under property 301, Hourly and Closed wing are absent from the unmatched list, which
            // leaves only Family.
            Assert.Equal(new[] { 0, 1 }, lMatch.ChannelRoomTypes.Select(R => R.ProductTypeID));
            Assert.Equal(new[] { "Family" }, lMatch.LordaliaWebRoomTypes.Select(R => R.ProductTypeName));
        }
    }
}
