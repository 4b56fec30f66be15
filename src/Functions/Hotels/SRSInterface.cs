using SdlUtils;

namespace ChannelManagement.Functions.Hotels
{
    public static class SRSInterface
    {
        /// <summary>
        /// Sends every reservation not at the CRS (CRS ID -1) to it, and keeps the CRS ID it hands out.
        /// </summary>
        public static void ResendSRSReservations()
        {
            foreach (SdhReservation lReservation in PmsDatabase.Reservations.FindAll(R => R.CRSID == -1))
            {
                SPMS2CRS.SdlReservation lInfo = new SPMS2CRS.SdlReservation
                {
                    ReservationID = lReservation.ReservationID,
                    VenueID = SdlCache.ActiveVenue.VenueID,
                    ChannelPropertyID = lReservation.ChannelPropertyID,
                    WebResNumber = lReservation.WebResNumber
                };

                if (SdlCache.PMS2WEB.UploadReservationInfo(ChannelProperty.toBytes(lInfo), out int lCRSID))
                    lReservation.CRSID = lCRSID;
            }
        }
    }
}
