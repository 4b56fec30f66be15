using System;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using Xunit;

namespace ChannelManagement.Tests
{
    public class RatesTests : PmsTest
    {
        [Fact]
        public void GetChannelRateSelection_LeavesOutInactiveConferenceOnlyAndInvalidPackages()
        {
            AddChannel(BOOKING_COM, false, "Booking.com");
            AddRateName(11, "Standard");
            AddRateName(12, "Old");
            PmsDatabase.RateNames[1].IsActive = false;
            AddRateName(13, "Conference");
            PmsDatabase.RateNames[2].ConfOnlyRate = true;
            AddRateName(14, "Dinner package", true);
            AddMonthRate(14, DateTime.Now, pProductID: 50, pRateType: (int)RateType.Single);
            AddRateName(15, "Breakfast package", true);
            AddMonthRate(15, DateTime.Now, pProductID: 51);

            var lSelection = new Rates(VENUE, BOOKING_COM).GetChannelRateSelection();

            Assert.Equal(new[] { -1, 11, 15 }, lSelection.Select(S => S.ID));
            Assert.Equal("<None>", lSelection[0].Text);
        }
    }
}
