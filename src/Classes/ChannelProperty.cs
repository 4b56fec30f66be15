/*
 * Holds a channel property on the PMS side and converts it to and from SPMS2CRS.ChannelProperty,
 * the type that ChannelManagement.ChannelProperty sends and loads. The two Map overloads copy the
 * same seven fields, so a field added on either side needs both.
 */
namespace ChannelManagement.Classes
{
    /// <summary>
    /// A venue's property on a channel (a Booking.com hotel, an Airbnb listing).
    /// </summary>
    public class ChannelProperty
    {
        public int ChannelPropertyID;
        public int VenueID;
        public int ChannelID;
        public string PropertyName;
        public string HotelCode;
        /// <summary>
        /// Copied as is in both directions; nothing in the mapping sets or checks it.
        /// </summary>
        public bool CAPIAuthorised;
        public string Status;

        public static SPMS2CRS.ChannelProperty Map(ChannelProperty pSource)
        {
            return new SPMS2CRS.ChannelProperty
            {
                ChannelPropertyID = pSource.ChannelPropertyID,
                VenueID = pSource.VenueID,
                ChannelID = pSource.ChannelID,
                PropertyName = pSource.PropertyName,
                HotelCode = pSource.HotelCode,
                CAPIAuthorised = pSource.CAPIAuthorised,
                Status = pSource.Status
            };
        }

        /// <summary>
        /// A null source throws NullReferenceException; LoadChannelProperty calls this only after a
        /// successful download.
        /// </summary>
        public static ChannelProperty Map(SPMS2CRS.ChannelProperty pSource)
        {
            return new ChannelProperty
            {
                ChannelPropertyID = pSource.ChannelPropertyID,
                VenueID = pSource.VenueID,
                ChannelID = pSource.ChannelID,
                PropertyName = pSource.PropertyName,
                HotelCode = pSource.HotelCode,
                CAPIAuthorised = pSource.CAPIAuthorised,
                Status = pSource.Status
            };
        }
    }
}
