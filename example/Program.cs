/*
 * Sets up one venue with two rate names and a month of accommodation rates in PmsDatabase, sends
 * two channels for it to the CRS through SdlCache.PMS2WEB, then reads rate selections and setups
 * back through Rates. The channel list goes over as BinaryFormatter bytes, the same encoding
 * ChannelProperty.toBytes uses. Each later step relies on the venue, rate names and channels saved
 * before it, so the order of steps in Main matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ChannelManagement;
using SdlUtils;
using SdlUtils.Structs;
using SPMS2CRS;

// Does the PMS's part: a venue with two rates in the PMS database stand-in, an own-website
// channel and a Booking.com channel configured at the CRS stand-in; then calls a few jobs.
class Program
{
    /// <summary>
    /// BOOKING_COM is ChannelID.BookingCom, so 1, which SdlCache.IsOnlineChannel counts as online;
    /// 10 is outside ChannelID and is not.
    /// </summary>
    const int VENUE = 1, OWN_WEBSITE = 10, BOOKING_COM = (int)SdlUtils.Enums.ChannelID.BookingCom;

    static void Main()
    {
        new SdlVenueInfo(VENUE) { Name = "Seaview Lodge", DefaultReservationRateNameID = 1 }.Save();
        // Key 710 matches the CurrencyNumber that each venue channel built by channel() carries.
        PmsDatabase.Currencies[710] = "R";
        PmsDatabase.RateNames.Add(new SdlUtils.SdhRateName { RateNameID = 1, Name = "Standard", Description = "Room only", IsActive = true });
        PmsDatabase.RateNames.Add(new SdlUtils.SdhRateName { RateNameID = 2, Name = "B&B", Description = "Bed and breakfast", IsActive = true });
        foreach (int lRateNameID in new[] { 1, 2 })
        {
            // mProductID stays at its default of -1, so each row holds accommodation rates for
            // product type 1 and counts as no extra in IsValidChannelPackage.
            var lVals = new SdhMonthRates.kRateVals { mRateNameID = lRateNameID, mVenueID = VENUE, mMonth = DateTime.Now.Month, mYear = DateTime.Now.Year, mProductTypeID = 1 };
            // mAdult2 has 31 slots, and each gets 900 + 100 × the rate name ID: 1000 for rate 1
            // and 1100 for rate 2.
            for (int i = 0; i < lVals.mAdult2.Count; i++)
                lVals.mAdult2[i] = 900 + 100 * lRateNameID;
            PmsDatabase.MonthRates.Add(lVals);
        }

        var lChannels = new[]
        {
            channel(OWN_WEBSITE, "Own website", true),
            channel(BOOKING_COM, "Booking.com", false)
        };
        using (MemoryStream ms = new MemoryStream())
        {
            new BinaryFormatter().Serialize(ms, lChannels);
            SdlCache.PMS2WEB.UploadVenueChannels(ms.ToArray(), out string lMessage);
            Console.WriteLine("CRS: " + lMessage);
        }

        Console.WriteLine("Rates Booking.com may sell:");
        foreach (ComboStruct lRate in new Rates(VENUE, BOOKING_COM).GetChannelRateSelection())
            Console.WriteLine("  " + lRate.ID + " " + lRate.Text);

        Console.WriteLine("Booking.com rate setup (none uploaded yet, so the venue's default):");
        print(new Rates(VENUE, BOOKING_COM).GetVenueChannelRates());

        var lSetup = new List<RatesSetup>
        {
            new RatesSetup { PublictRateID = 1 }, new RatesSetup { PublictRateID = 2, IncludedPriceText = "Breakfast" },
            new RatesSetup { PublictRateID = -1 }, new RatesSetup { PublictRateID = -1 }
        };
        ResponseStruct lResponse = new Rates(VENUE, OWN_WEBSITE).UploadVenueChannelRates(lSetup, 1);
        Console.WriteLine("Upload own website rates: " + lResponse.Result + " - " + lResponse.MessageText);

        Console.WriteLine("Own website rate setup:");
        print(new Rates(VENUE, OWN_WEBSITE).GetVenueChannelRates());
    }

    static VenueChannelInfo channel(int pChannelID, string pName, bool pOwnWebsite)
    {
        return new VenueChannelInfo
        {
            mChannel = new SdlChannel { ChannelID = pChannelID, Name = pName, OwnWebsiteChannel = pOwnWebsite },
            mVenueChannel = new SdlVenueChannel { VenueID = VENUE, ChannelID = pChannelID, CurrencyNumber = 710 }
        };
    }

    static void print(List<RatesSetup> pRates)
    {
        // GetRateName returns an empty string for an ID with no rate name, so an entry with rate
        // -1 prints no name.
        foreach (RatesSetup lRate in pRates)
            Console.WriteLine("  " + lRate.RateName + ": rate " + lRate.PublictRateID + " " + SdhRateNames.GetRateName(lRate.PublictRateID) + " " + lRate.IncludedPriceText);
    }
}
