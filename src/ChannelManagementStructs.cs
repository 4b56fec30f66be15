/*
 * Plain data containers, nested in one class, that carry channel, venue, rate, image and room-type
 * data between the channel-management code and the upload calls. Every one is a struct, so
 * assigning it or reading it from a List gives a copy, and changes must be written back, as
 * Venue.GetVenueChannelsRates does for each RateStruct. List fields stay null until a caller
 * assigns them.
 */
using SdlUtils;
using System;
using System.Collections.Generic;

using ChannelManagement.Classes;
using SPMS2CRS;
using SBase;

namespace ChannelManagement
{
    public class ChannelManagementStructs
    {
        /// <summary>
        /// Used to get all unuploaded channels for a specified venue.
        /// </summary>
        public struct VenueChannelInfos
        {
            public List<VenueChannelInfo> Channels;
            public List<ChannelProperty> ChannelProperties;
        }

        /// <summary>
        /// Pairs a channel with its venue-specific settings; ProductIDs is null unless a caller
        /// sets it.
        /// </summary>
        public struct VenueChannelInfo
        {
            public SdlChannel mChannel;
            public SdlVenueChannel mVenueChannel;

            public List<int> ProductIDs;
        }

        /// <summary>
        /// Bundles what is gathered for one channel and venue; copying the struct copies only the
        /// references to its lists and objects, so the copies share them.
        /// </summary>
        public struct ChannelsStruct
        {
            public VenueChannelInfo Channel;
            public List<WebRoomType.PolicySetup> Policies;
            public List<WebRoomType.PolicySetup> CancelPolicies;
            public List<SdlFeePolicies> FeePolicies;
            public List<SdlAttractions> Attractions;
            public SdlRestaurant Restaurant;
            public SdlVenueInfo VenueInfo;
            public List<int> SelectedRoomIDs;
            public List<Structs.RatesSetup> SelectedRates;
            public List<WebRoomType> WebRoomTypes;
            public List<SdlImage> GalleryImages;
            public List<BDCPromotion> Promotions;
            public List<SdlChannelVenueSpecial> VenueSpecials;
            public SdlImage WebsiteLogo;
            public List<Structs.RoomTypeImageStruct> RoomTypeImages;
            public List<BDCOpportunity> Opportunities;
            public ChannelProperty ChannelProperty;
            public List<WebRoomType> OnlineRoomTypes;
            public string HotelCode;
        }

        /// <summary>
        /// A helper struct used to export rooms setups
        /// </summary>
        public struct RoomsSetup
        {
            public int ProductID;
            public int ProductTypeID;
            public string ProductName;
            public string ProductTypeName;
            public bool Uploaded;
            public bool IsDorm;
        }

		/// <summary>
		/// In Venue.GetVenueChannelsRates, RateNameID and Channels come from an entry such as
		/// "12-BDC" (ID 12, Channels "BDC"); the other fields come from the matching rate name, and
		/// Display is true when the ID is one of the first two calendar display values.
		/// </summary>
		public struct RateStruct
		{
			public int RateNameID;
			public bool Display;
			public string RateName;
			public string RateDescription;
			public DateTime LastDate;
			public bool IsPackage;
			public string Channels;
		}

		public struct ImageStruct
		{
			public int ImageID;
			public int BDCTagID;
			public string Base64Image;
			public bool IsMain;
		}

		public struct InternetRoomTypeDetails
		{
			public int ProductTypeID;
			public string Name;
			public string Description;
			public string ChildPolicy;
			public double FloorSize;
			public bool Smoking;
			public int BookingComRoomTypeID;
			public List<SdlRoomType.RoomTypeBedSetup> BedSetups;
			public List<SdlRoomType.RoomTypeFacility> Facilities;
		}

        public struct LordaliaActiveSpecial
        {
            public int SpecialID;
            public string Description;
            public DateTime StartDate;
            public DateTime EndDate;
            public object Value1;
            public object Value2;
            public string Voucher;
            public int RateNameID;
        }
    }
}
