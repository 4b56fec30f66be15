/*
 * Tests how Rates uploads, reads back and deactivates rate rules against the in-memory CRS. Each
 * test builds a RateRules set in which one slot carries an active rule and the others share an
 * inactive default. It uploads the set for Booking.com or the own-website channel, then checks
 * Crs.RateRules or the list that GetUploadedRateRules returns. Rule dates span two weeks that
 * start on a Monday, so the week-day test can check how a rule limited to some days is stored as
 * separate date runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SPMS2CRS.SdlDB;
using Xunit;

namespace ChannelManagement.Tests
{
    public class RateRulesTests : PmsTest
    {
        /// <summary>
        /// RATE becomes the PublicRateID of every rule, and ROOM_TYPE is the product type used both
        /// for upload and for read-back.
        /// </summary>
        const int RATE = 11, ROOM_TYPE = 1;
        /// <summary>
        /// MONDAY starts the fourteen-day window of every rule, and the week-day test needs it to
        /// fall on a Monday.
        /// </summary>
        static readonly DateTime MONDAY = new DateTime(2027, 1, 4);

        public RateRulesTests()
        {
            AddChannel(BOOKING_COM, false, "Booking.com");
            AddChannel(OWN_WEBSITE, true, "Own website");
        }

        static Rates.RateRules Rules(int pProductTypeID, Rates.RateRuleValues pValues)
        {
            // lOff has no RuleType, no Active flag and an empty week-day set. One instance fills
            // six slots, and pValues goes into MaxAdvance only. The slot name does not limit the
            // rule type it carries: tests put MinLengthOfStay or ClosedOnArrival values there.
            Rates.RateRuleValues lOff = new Rates.RateRuleValues { WeekDays = new Rates.RateRuleWeekDays() };
            return new Rates.RateRules
            {
                ProductTypeID = pProductTypeID, CloseRoom = lOff, MinLengthOfStay = lOff, MaxLengthOfStay = lOff, ClosedOnArrival = lOff,
                ClosedOnDeparture = lOff, MinAdvance = lOff, MaxAdvance = pValues
            };
        }

        static Rates.RateRuleValues Rule(RateRuleType pType, int pValue, string pAdvance = null, Rates.RateRuleWeekDays pWeekDays = null)
        {
            // The window runs from MONDAY to MONDAY+13. Null week days become an empty set, and
            // the first test shows that an empty set is stored as one rule over the whole window.
            return new Rates.RateRuleValues
            {
                RuleType = (int)pType, Active = true, Value = pValue, Advance = pAdvance, PublicRateID = RATE, CompanyRateID = -1,
                FromDate = MONDAY, ToDate = MONDAY.AddDays(13), WeekDays = pWeekDays ?? new Rates.RateRuleWeekDays()
            };
        }

        bool Upload(Rates.RateRuleValues pValues, int pChannelID = BOOKING_COM, int pProductTypeID = ROOM_TYPE)
        {
            // Passes -1 in the argument where the room-type test passes channel property 300.
            return Rates.UploadRateRules(Rules(pProductTypeID, pValues), VENUE, pChannelID, -1, 3);
        }

        [Fact]
        public void UploadRateRules_KeepsTheRuleAtTheCRS()
        {
            Assert.True(Upload(Rule(RateRuleType.MinLengthOfStay, 2)));

            var lRule = Crs.RateRules.Single();
            Assert.Equal((int)RateRuleType.MinLengthOfStay, lRule.RuleType);
            Assert.Equal(2, lRule.RuleValue);
            Assert.Equal(new[] { MONDAY, MONDAY.AddDays(13) }, new[] { lRule.FromDate, lRule.ToDate });
        }

        [Fact]
        public void UploadRateRules_SplitsWeekDaysIntoRunsThatReadBackAsOneRule()
        {
            // The ClosedOnArrival rule in MaxAdvance has no week days, so it stays one row. The
            // Monday-to-Wednesday MinLengthOfStay rule is set separately.
            Rates.RateRules lRules = Rules(ROOM_TYPE, Rule(RateRuleType.ClosedOnArrival, 1));
            lRules.MinLengthOfStay = Rule(RateRuleType.MinLengthOfStay, 2, pWeekDays: new Rates.RateRuleWeekDays { Monday = true, Tuesday = true, Wednesday = true });
            Rates.UploadRateRules(lRules, VENUE, BOOKING_COM, -1, 3);

            var lWeekDayRuns = Crs.RateRules.Where(R => R.RuleType == (int)RateRuleType.MinLengthOfStay).ToList();
            // Worked example: the window Monday..Monday+13 with Monday to Wednesday ticked gives
            // runs from day 0 to day 2 and from day 7 to day 9. Thursday to Sunday are not stored.
            Assert.Equal(new[] { MONDAY, MONDAY.AddDays(7) }, lWeekDayRuns.Select(R => R.FromDate));
            Assert.Equal(new[] { MONDAY.AddDays(2), MONDAY.AddDays(9) }, lWeekDayRuns.Select(R => R.ToDate));
            // Both runs share one Guid, and that Guid lets the read-back merge them.
            Assert.Single(lWeekDayRuns.Select(R => R.Guid).Distinct());

            var lRead = Rates.GetUploadedRateRules(ROOM_TYPE, RATE, VENUE, BOOKING_COM);
            // Two rules come back: the ClosedOnArrival rule and the merged week-day rule. The
            // merged rule spans from the first run's FromDate to the last run's ToDate (Monday+9),
            // not the original Monday+13.
            Assert.Equal(2, lRead.Count);
            var lRule = lRead.Single(R => R.WeekDays.Count > 0);
            Assert.Equal(new[] { "Monday", "Tuesday", "Wednesday" }, lRule.WeekDays.OrderBy(D => D));
            Assert.Equal(new[] { MONDAY, MONDAY.AddDays(9) }, new[] { lRule.FromDate, lRule.ToDate });
        }

        [Fact]
        public void UploadRateRules_WithoutRoomTypeGoesToEveryRoomTypeOfTheRate()
        {
            // Property 300 is linked to RATE through a ChannelRateInfo and has room types 1 and 2.
            AddProperty(300);
            Crs.ChannelRateInfos.Add(new SPMS2CRS.SdlVenueChannel.ChannelManagerRateInfo { VenueID = VENUE, ChannelID = BOOKING_COM, ChannelPropertyID = 300, RateNameID = RATE });
            Crs.RoomTypes.Add(new SPMS2CRS.SdlRoomType { VenueID = VENUE, ChannelPropertyID = 300, ProductTypeID = 1 });
            Crs.RoomTypes.Add(new SPMS2CRS.SdlRoomType { VenueID = VENUE, ChannelPropertyID = 300, ProductTypeID = 2 });

            // With ProductTypeID -1, one rule is written for each room type of the rate at that
            // property.
            Assert.True(Rates.UploadRateRules(Rules(-1, Rule(RateRuleType.Closed, 1)), VENUE, BOOKING_COM, 300, 3));

            Assert.Equal(new[] { 1, 2 }, Crs.RateRules.Select(R => R.ProductTypeID));
        }

        [Fact]
        public void GetUploadedRateRules_WritesTheValues()
        {
            // Each upload adds a different rule type. Read-back shows the flag values 1 and 0 as
            // Yes and No, Advance "D" as Days, and MaxLengthOfStay under the label "Max LOS".
            Upload(Rule(RateRuleType.ClosedOnArrival, 1));
            Upload(Rule(RateRuleType.ClosedOnDeparture, 0));
            Upload(Rule(RateRuleType.MinAdvance, 2, "D"));
            Upload(Rule(RateRuleType.MaxLengthOfStay, 5));

            var lRules = Rates.GetUploadedRateRules(ROOM_TYPE, RATE, VENUE, BOOKING_COM);

            Assert.Equal(new[] { "Closed On Arrival:Yes", "Closed On Departure:No", "Min Advance:2 Days", "Max LOS:5" },
                lRules.Select(R => R.RuleText + ":" + R.Value));
        }

        [Fact]
        public void DeActivateRateRules_OnlineChannelSendsValueZero()
        {
            Upload(Rule(RateRuleType.MinLengthOfStay, 2));
            int lID = Crs.RateRules.Single().RateRuleID;

            // Booking.com is not an own-website channel, so the row is only flagged inactive.
            // GetUploadedRateRules then returns one rule valued "0", and deactivating that rule
            // too leaves nothing to read back.
            Assert.True(Rates.DeActivateRateRules(new List<int> { lID }, RATE, VENUE, BOOKING_COM, 3));

            Assert.False(Crs.RateRules.Single(R => R.RateRuleID == lID).IsActive);
            var lZero = Rates.GetUploadedRateRules(ROOM_TYPE, RATE, VENUE, BOOKING_COM).Single();
            Assert.Equal("0", lZero.Value);

            Rates.DeActivateRateRules(new List<int> { lZero.RateRuleID }, RATE, VENUE, BOOKING_COM, 3);

            Assert.Empty(Rates.GetUploadedRateRules(ROOM_TYPE, RATE, VENUE, BOOKING_COM));
        }

        [Fact]
        public void DeActivateRateRules_OtherChannelDeletes()
        {
            // On the own-website channel, deactivation removes the row from Crs.RateRules instead
            // of flagging it.
            Upload(Rule(RateRuleType.MinLengthOfStay, 2), OWN_WEBSITE);

            Rates.DeActivateRateRules(new List<int> { Crs.RateRules.Single().RateRuleID }, RATE, VENUE, OWN_WEBSITE, 3);

            Assert.Empty(Crs.RateRules);
        }
    }
}
