/*
 * Holds PMS-side copies of the CRS promotion, opportunity, cancel reason and channel cancellation
 * types, each with static Map methods that copy fields one for one. Promotions and opportunities
 * map both ways. Cancel reasons are mapped only from the CRS side, and channel cancellations only
 * to it.
 */
namespace ChannelManagement
{
    public class BDCPromotion
    {
        public int PromotionID;
        public int VenueID;
        public int ChannelPropertyID;
        public string Name;
        public decimal DiscountPercentage;
        public System.DateTime FromDate;
        public System.DateTime ToDate;
        public bool IsActive;

        /// <summary>
        /// A field added here must also go into the reverse Map, or it is lost on a round trip; a
        /// null source throws NullReferenceException.
        /// </summary>
        public static BDCPromotion Map(SPMS2CRS.BDCPromotion pSource)
        {
            return new BDCPromotion
            {
                PromotionID = pSource.PromotionID,
                VenueID = pSource.VenueID,
                ChannelPropertyID = pSource.ChannelPropertyID,
                Name = pSource.Name,
                DiscountPercentage = pSource.DiscountPercentage,
                FromDate = pSource.FromDate,
                ToDate = pSource.ToDate,
                IsActive = pSource.IsActive
            };
        }

        /// <summary>
        /// Values pass through unchecked, so DiscountPercentage and the date range reach the CRS
        /// exactly as the caller set them.
        /// </summary>
        public static SPMS2CRS.BDCPromotion Map(BDCPromotion pSource)
        {
            return new SPMS2CRS.BDCPromotion
            {
                PromotionID = pSource.PromotionID,
                VenueID = pSource.VenueID,
                ChannelPropertyID = pSource.ChannelPropertyID,
                Name = pSource.Name,
                DiscountPercentage = pSource.DiscountPercentage,
                FromDate = pSource.FromDate,
                ToDate = pSource.ToDate,
                IsActive = pSource.IsActive
            };
        }
    }

    public class BDCOpportunity
    {
        public int OpportunityID;
        public int VenueID;
        public int ChannelPropertyID;
        public string Title;
        public string Status;

        /// <summary>
        /// Status is copied as text, with no check against any list of values.
        /// </summary>
        public static BDCOpportunity Map(SPMS2CRS.BDCOpportunity pSource)
        {
            return new BDCOpportunity
            {
                OpportunityID = pSource.OpportunityID,
                VenueID = pSource.VenueID,
                ChannelPropertyID = pSource.ChannelPropertyID,
                Title = pSource.Title,
                Status = pSource.Status
            };
        }

        public static SPMS2CRS.BDCOpportunity Map(BDCOpportunity pSource)
        {
            return new SPMS2CRS.BDCOpportunity
            {
                OpportunityID = pSource.OpportunityID,
                VenueID = pSource.VenueID,
                ChannelPropertyID = pSource.ChannelPropertyID,
                Title = pSource.Title,
                Status = pSource.Status
            };
        }
    }

    public class AirbnbCancelReason
    {
        public string Code;
        public string Text;

        public static AirbnbCancelReason Map(SPMS2CRS.AirbnbCancelReason pSource)
        {
            // Only a CRS-to-PMS mapping is defined for cancel reasons.
            return new AirbnbCancelReason { Code = pSource.Code, Text = pSource.Text };
        }
    }

    public class CancelChannelRes
    {
        public int VenueID;
        public int ChannelPropertyID;
        public string WebResNumber;
        public string ReasonCode;
        public string Message;

        /// <summary>
        /// WebResNumber and ReasonCode are sent as given; ReasonCode is a plain string and is not
        /// checked against any AirbnbCancelReason.
        /// </summary>
        public static SPMS2CRS.CancelChannelRes Map(CancelChannelRes pSource)
        {
            return new SPMS2CRS.CancelChannelRes
            {
                VenueID = pSource.VenueID,
                ChannelPropertyID = pSource.ChannelPropertyID,
                WebResNumber = pSource.WebResNumber,
                ReasonCode = pSource.ReasonCode,
                Message = pSource.Message
            };
        }
    }
}
