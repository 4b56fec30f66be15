/*
 * Tests Airbnb cancellation through BookingsCom against a single held reservation. The constructor
 * registers the Airbnb channel, adds reservation HM42 for property 301 to the PMS database and
 * uploads it. Each test then asks for cancel reasons or sends a CancelChannelRes, and checks the
 * returned message and the CRS's copy of the reservation.
 */
using System.Linq;
using ChannelManagement.Channels;
using SdlUtils;
using Xunit;

namespace ChannelManagement.Tests
{
    public class AirbnbTests : PmsTest
    {
        const int PROPERTY = 301;

        public AirbnbTests()
        {
            AddChannel((int)SdlUtils.Enums.ChannelID.AirBNB, false, "Airbnb");
            PmsDatabase.Reservations.Add(new SdhReservation { ReservationID = 1, WebResNumber = "HM42", ChannelPropertyID = PROPERTY });
            // The tests rely on this upload to place HM42 in Crs.Reservations, which later
            // assertions read with Single().
            new Venue(VENUE, (int)SdlUtils.Enums.ChannelID.AirBNB).UploadReservations(3);
        }

        /// <summary>
        /// Requests differ only in reservation number and reason code; VenueID, property and
        /// Message stay fixed.
        /// </summary>
        static CancelChannelRes Cancel(string pWebResNumber, string pReasonCode)
        {
            return new CancelChannelRes { VenueID = VENUE, ChannelPropertyID = PROPERTY, WebResNumber = pWebResNumber, ReasonCode = pReasonCode, Message = "Flooded" };
        }

        [Fact]
        public void GetAirbnbCancelReasons_ForAHeldReservationOnly()
        {
            Assert.Contains("GUEST_REQUEST", BookingsCom.GetAirbnbCancelReasons(VENUE, PROPERTY, "HM42").Select(R => R.Code));
            // HM43 was never uploaded, so the call is expected to give an empty list rather than
            // fail.
            Assert.Empty(BookingsCom.GetAirbnbCancelReasons(VENUE, PROPERTY, "HM43"));
        }

        [Fact]
        public void CancelChannelReservation_CancelsWithTheChosenReason()
        {
            Assert.True(BookingsCom.CancelChannelReservation(Cancel("HM42", "PROPERTY_UNAVAILABLE"), out string lMessage));

            Assert.Equal("Reservation HM42 cancelled", lMessage);
            Assert.Equal("PROPERTY_UNAVAILABLE", Crs.Reservations.Single().CancelReasonCode);
            // Once HM42 is cancelled, no cancel reasons are offered for it any more.
            Assert.Empty(BookingsCom.GetAirbnbCancelReasons(VENUE, PROPERTY, "HM42"));
        }

        [Fact]
        public void CancelChannelReservation_RefusesUnknownReservationOrReason()
        {
            Assert.False(BookingsCom.CancelChannelReservation(Cancel("HM43", "OTHER"), out string lMessage));
            Assert.Equal("Reservation HM43 not found", lMessage);

            // The reservation exists here, so the refusal must come from the reason code; after
            // both refusals the held reservation is still not cancelled.
            Assert.False(BookingsCom.CancelChannelReservation(Cancel("HM42", "BORED"), out lMessage));
            Assert.Equal("Cancel reason BORED is not known", lMessage);
            Assert.False(Crs.Reservations.Single().IsCancelled);
        }
    }
}
