/*
 * Holds a room type on the PMS side and maps it to and from SPMS2CRS.SdlRoomType, the form the CRS
 * sends and receives. Mapping from the CRS copies every field and converts the facility and bed
 * setup lists entry by entry. Mapping to the CRS does the same and turns null lists into empty
 * ones. The nested classes mirror SdlRoomType's nested types. ChannelProperty.UploadRoomTypeInfo
 * maps a room type this way before sending it, and Rooms.GetWebRoomTypes maps each downloaded one
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using SPMS2CRS;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// A PMS room type as the CRS sells it on a channel property.
    /// </summary>
    public class WebRoomType
    {
        /// <summary>
        /// Ties the room type to a PMS product type; UploadRoomTypeInfo uses it to look up the
        /// product type description.
        /// </summary>
        public int ProductTypeID;
        public string ProductTypeName;
        public int ChannelPropertyID;
        public string BookingComRoomCode;
        public int DisplaySequence;
        public int VenueID;
        public int MaxPax;
        public int MaxPaxChild1;
        public int MaxPaxChild2;
        public int MaxPaxChild3;
        public string BookingComName;
        public int BookingComRoomTypeID;
        public string AirBNBName;
        public string AirBNBCategory;
        /// <summary>
        /// Starts as an empty list, so a new room type maps with no facilities; a caller may still
        /// set it to null, which the outbound Map treats as empty.
        /// </summary>
        public List<RoomTypeFacility> Facilities = new List<RoomTypeFacility>();
        public List<RoomTypeBedSetup> BedSetups = new List<RoomTypeBedSetup>();
        public string ChildPolicy;
        public double FloorSize;
        public bool Smoking;
        public bool AllowRTBLeadTime;
        public bool AllowRTBMaxNights;
        public int BookingLeadTime;
        public decimal DefaultPrice;
        public int MaxDaysNotice;
        public int MaxNights;
        public int MinNights;
        public int TurnoverDays;

        /// <summary>
        /// Expects non-null Facilities and BedSetups on the source, because Enumerable.Select
        /// throws ArgumentNullException on a null list.
        /// </summary>
        public static WebRoomType Map(SdlRoomType pSource)
        {
            return new WebRoomType
            {
                ProductTypeID = pSource.ProductTypeID,
                ProductTypeName = pSource.ProductTypeName,
                ChannelPropertyID = pSource.ChannelPropertyID,
                BookingComRoomCode = pSource.BookingComRoomCode,
                DisplaySequence = pSource.DisplaySequence,
                VenueID = pSource.VenueID,
                MaxPax = pSource.MaxPax,
                MaxPaxChild1 = pSource.MaxPaxChild1,
                MaxPaxChild2 = pSource.MaxPaxChild2,
                MaxPaxChild3 = pSource.MaxPaxChild3,
                BookingComName = pSource.BookingComName,
                BookingComRoomTypeID = pSource.BookingComRoomTypeID,
                AirBNBName = pSource.AirBNBName,
                AirBNBCategory = pSource.AirBNBCategory,
                Facilities = pSource.Facilities.Select(RoomTypeFacility.Map).ToList(),
                BedSetups = pSource.BedSetups.Select(RoomTypeBedSetup.Map).ToList(),
                ChildPolicy = pSource.ChildPolicy,
                FloorSize = pSource.FloorSize,
                Smoking = pSource.Smoking,
                AllowRTBLeadTime = pSource.AllowRTBLeadTime,
                AllowRTBMaxNights = pSource.AllowRTBMaxNights,
                BookingLeadTime = pSource.BookingLeadTime,
                DefaultPrice = pSource.DefaultPrice,
                MaxDaysNotice = pSource.MaxDaysNotice,
                MaxNights = pSource.MaxNights,
                MinNights = pSource.MinNights,
                TurnoverDays = pSource.TurnoverDays
            };
        }

        /// <summary>
        /// SdlRoomType.ProductTypeDescription is not set here; UploadRoomTypeInfo fills it from the
        /// PMS product type after mapping.
        /// </summary>
        public static SdlRoomType Map(WebRoomType pSource)
        {
            // New nested entries are built for each facility and bed setup, so the result shares
            // no list with pSource.
            return new SdlRoomType
            {
                ProductTypeID = pSource.ProductTypeID,
                ProductTypeName = pSource.ProductTypeName,
                ChannelPropertyID = pSource.ChannelPropertyID,
                BookingComRoomCode = pSource.BookingComRoomCode,
                DisplaySequence = pSource.DisplaySequence,
                VenueID = pSource.VenueID,
                MaxPax = pSource.MaxPax,
                MaxPaxChild1 = pSource.MaxPaxChild1,
                MaxPaxChild2 = pSource.MaxPaxChild2,
                MaxPaxChild3 = pSource.MaxPaxChild3,
                BookingComName = pSource.BookingComName,
                BookingComRoomTypeID = pSource.BookingComRoomTypeID,
                AirBNBName = pSource.AirBNBName,
                AirBNBCategory = pSource.AirBNBCategory,
                Facilities = (pSource.Facilities ?? new List<RoomTypeFacility>()).Select(F => new SdlRoomType.RoomTypeFacility { Name = F.Name }).ToList(),
                BedSetups = (pSource.BedSetups ?? new List<RoomTypeBedSetup>()).Select(B => new SdlRoomType.RoomTypeBedSetup { BedType = B.BedType, Quantity = B.Quantity }).ToList(),
                ChildPolicy = pSource.ChildPolicy,
                FloorSize = pSource.FloorSize,
                Smoking = pSource.Smoking,
                AllowRTBLeadTime = pSource.AllowRTBLeadTime,
                AllowRTBMaxNights = pSource.AllowRTBMaxNights,
                BookingLeadTime = pSource.BookingLeadTime,
                DefaultPrice = pSource.DefaultPrice,
                MaxDaysNotice = pSource.MaxDaysNotice,
                MaxNights = pSource.MaxNights,
                MinNights = pSource.MinNights,
                TurnoverDays = pSource.TurnoverDays
            };
        }

        public class PolicySetup
        {
            public int RateNameID;
            public int ProductTypeID;
            public string RateName;
            public string ProductTypeName;

            public static PolicySetup Map(SdlRoomType.PolicySetup pSource)
            {
                // Only the two IDs are copied, so RateName and ProductTypeName stay null after
                // mapping.
                return new PolicySetup { RateNameID = pSource.RateNameID, ProductTypeID = pSource.ProductTypeID };
            }
        }

        /// <summary>
        /// A facility keeps only its name.
        /// </summary>
        public class RoomTypeFacility
        {
            public string Name;

            public static RoomTypeFacility Map(SdlRoomType.RoomTypeFacility pSource)
            {
                return new RoomTypeFacility { Name = pSource.Name };
            }
        }

        /// <summary>
        /// One bed type and its quantity for the room type.
        /// </summary>
        public class RoomTypeBedSetup
        {
            public string BedType;
            public int Quantity;

            /// <summary>
            /// Quantity is copied as is, so zero or negative counts pass through.
            /// </summary>
            public static RoomTypeBedSetup Map(SdlRoomType.RoomTypeBedSetup pSource)
            {
                return new RoomTypeBedSetup { BedType = pSource.BedType, Quantity = pSource.Quantity };
            }
        }
    }
}
