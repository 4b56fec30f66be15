/*
 * Fetches a venue's channel settings from the CRS through SdlCache.PMS2WEB and decodes them into
 * VenueChannelInfo objects. The Booking.com and Airbnb channel types get the same numbers as
 * SdlUtils.Enums.ChannelID.
 */
using System.Collections.Generic;
using System.Linq;
using SdlUtils;

namespace ChannelManagement
{
    public static class VenueChannels
    {
        /// <summary>
        /// The channels configured for the venue at the CRS.
        /// </summary>
        public static List<SPMS2CRS.VenueChannelInfo> GetVenueChannels(int pVenueID)
        {
            byte[] lData;
            // A failed download gives an empty list, never null, so callers can loop over the
            // result without checking.
            if (!SdlCache.PMS2WEB.DownloadVenueChannels(pVenueID, out lData))
                return new List<SPMS2CRS.VenueChannelInfo>();

            return ChannelProperty.fromBytes<SPMS2CRS.VenueChannelInfo[]>(lData).ToList();
        }
    }

    public class Channel
    {
        /// <summary>
        /// The values equal ChannelID's, so casting through int between ChannelTypes and ChannelID
        /// keeps the channel.
        /// </summary>
        public enum ChannelTypes
        {
            BookingCom = (int)SdlUtils.Enums.ChannelID.BookingCom,
            AirBNB = (int)SdlUtils.Enums.ChannelID.AirBNB
        }
    }
}
