// Stand-in for the CRS, the channel-management web service behind SdlCache.PMS2WEB (not
// available here). It keeps the service's BinaryFormatter byte[] protocol and answers every
// call from what was uploaded to it, per venue, channel and channel property. What only
// Booking.com or Airbnb could answer is answered from the channel properties and
// reservations it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SPMS2CRS.SdlDB;

namespace SPMS2CRS
{
    public class CRSService
    {
        public List<SdlVenue> Venues = new List<SdlVenue>();
        public List<VenueChannelInfo> VenueChannels = new List<VenueChannelInfo>();
        public Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();
        public List<SdhRateName> RateNames = new List<SdhRateName>();
        public List<SdhRate.RateValues> Rates = new List<SdhRate.RateValues>();
        public List<SdlVenueChannel.ChannelManagerRateInfo> ChannelRateInfos = new List<SdlVenueChannel.ChannelManagerRateInfo>();
        public List<SdlProductType> ProductTypes = new List<SdlProductType>();
        public List<SdlProduct> Products = new List<SdlProduct>();
        public List<RateRule.Rule> RateRules = new List<RateRule.Rule>();
        public List<BDCUploadStruct> ChannelProperties = new List<BDCUploadStruct>();
        public List<BDCPromotion> Promotions = new List<BDCPromotion>();
        public List<BDCOpportunity> Opportunities = new List<BDCOpportunity>();
        public List<SdlRoomType> RoomTypes = new List<SdlRoomType>();
        public List<SdlWebImage> WebImages = new List<SdlWebImage>();
        public List<SdlReservation> Reservations = new List<SdlReservation>();

        /// <summary>
        /// The reasons Airbnb accepts for a host's cancellation.
        /// </summary>
        public List<AirbnbCancelReason> AirbnbCancelReasons = new List<AirbnbCancelReason>
        {
            new AirbnbCancelReason { Code = "DOUBLE_BOOKED", Text = "The dates are booked twice" },
            new AirbnbCancelReason { Code = "PROPERTY_UNAVAILABLE", Text = "The property cannot host the guest" },
            new AirbnbCancelReason { Code = "GUEST_REQUEST", Text = "The guest asked to cancel" },
            new AirbnbCancelReason { Code = "OTHER", Text = "Other reason" }
        };

        private int mLastID;

        #region Venues

        public bool DownloadVenue(int pVenueID, out byte[] pData)
        {
            SdlVenue lVenue = Venues.Find(V => V.VenueID == pVenueID);
            pData = lVenue == null ? null : toBytes(lVenue);
            return lVenue != null;
        }

        public bool UploadVenueInfo(byte[] pData)
        {
            SdlVenue lVenue = fromBytes<SdlVenue>(pData);
            Venues.RemoveAll(V => V.VenueID == lVenue.VenueID);
            Venues.Add(lVenue);
            return true;
        }

        public bool UploadImageInfo(byte[] pData, string pTable, string pField, int pKeyID, int pKeyID2, string pKey3)
        {
            if (pData == null || pData.Length == 0)
                return false;

            Images[imageKey(pTable, pField, pKeyID, pKeyID2, pKey3)] = pData;
            return true;
        }

        public bool DeleteImageInfo(string pTable, string pField, int pKeyID, int pKeyID2, string pKey3)
        {
            return Images.Remove(imageKey(pTable, pField, pKeyID, pKeyID2, pKey3));
        }

        /// <summary>
        /// Removes everything held for the venue.
        /// </summary>
        public bool DeleteVenueInfo(int pVenueID)
        {
            if (!holdsVenue(pVenueID))
                return false;

            Venues.RemoveAll(V => V.VenueID == pVenueID);
            VenueChannels.RemoveAll(C => C.mVenueChannel.VenueID == pVenueID);
            foreach (string lKey in Images.Keys.Where(K => K.StartsWith("SdVenues|") && K.Split('|')[2] == pVenueID.ToString()).ToList())
                Images.Remove(lKey);
            RateNames.RemoveAll(R => R.VenueID == pVenueID);
            Rates.RemoveAll(R => R.mVenueID == pVenueID);
            ChannelRateInfos.RemoveAll(R => R.VenueID == pVenueID);
            ProductTypes.RemoveAll(P => P.VenueID == pVenueID);
            Products.RemoveAll(P => P.VenueID == pVenueID);
            RateRules.RemoveAll(R => R.VenueID == pVenueID);
            ChannelProperties.RemoveAll(P => P.VenueID == pVenueID);
            Promotions.RemoveAll(P => P.VenueID == pVenueID);
            Opportunities.RemoveAll(O => O.VenueID == pVenueID);
            RoomTypes.RemoveAll(R => R.VenueID == pVenueID);
            WebImages.RemoveAll(I => I.VenueID == pVenueID);
            Reservations.RemoveAll(R => R.VenueID == pVenueID);
            return true;
        }

        public bool UploadVenueChannels(byte[] pData, out string pMessage)
        {
            VenueChannelInfo[] lChannels = fromBytes<VenueChannelInfo[]>(pData);
            foreach (VenueChannelInfo lChannel in lChannels)
            {
                VenueChannels.RemoveAll(C => C.mVenueChannel.VenueID == lChannel.mVenueChannel.VenueID && C.mChannel.ChannelID == lChannel.mChannel.ChannelID);
                VenueChannels.Add(lChannel);
            }

            pMessage = lChannels.Length + " venue channel(s) uploaded";
            return true;
        }

        public bool DownloadVenueChannels(int pVenueID, out byte[] pData)
        {
            VenueChannelInfo[] lChannels = VenueChannels.Where(C => C.mVenueChannel.VenueID == pVenueID).ToArray();
            pData = toBytes(lChannels);
            return lChannels.Length > 0;
        }

        #endregion

        #region Rates

        /// <summary>
        /// One "RateNameID-channel names" string for each rate name uploaded for the venue.
        /// </summary>
        public bool GetVenueRateChannels(int pVenueID, out string[] pVenueRateChannels)
        {
            pVenueRateChannels = RateNames.Where(R => R.VenueID == pVenueID).GroupBy(R => R.RateNameID)
                .Select(G => G.Key + "-" + string.Join(", ", G.Select(R => channelName(pVenueID, R.ChannelID)).Distinct()))
                .ToArray();
            return holdsVenue(pVenueID);
        }

        public bool UploadRateName(byte[] pData)
        {
            SdhRateName lRateName = fromBytes<SdhRateName>(pData);
            RateNames.RemoveAll(R => R.VenueID == lRateName.VenueID && R.ChannelID == lRateName.ChannelID && R.RateNameID == lRateName.RateNameID);
            RateNames.Add(lRateName);
            return true;
        }

        public bool UploadRateInfo(byte[] pData)
        {
            SdhRate lRate = fromBytes<SdhRate>(pData);
            if (lRate.mRateVals == null)
                return false;

            foreach (SdhRate.RateValues lVals in lRate.mRateVals)
            {
                Rates.RemoveAll(R => R.mVenueID == lVals.mVenueID && R.mRateNameID == lVals.mRateNameID && R.mMonth == lVals.mMonth && R.mYear == lVals.mYear
                    && R.mProductID == lVals.mProductID && R.mProductTypeID == lVals.mProductTypeID);
                Rates.Add(lVals);
            }
            return true;
        }

        public bool UpdateChannelManagerRateInfo2(byte[] pData)
        {
            SdlVenueChannel.ChannelManagerRateInfo lInfo = fromBytes<SdlVenueChannel.ChannelManagerRateInfo>(pData);
            if (findVenueChannel(lInfo.VenueID, lInfo.ChannelID) == null)
                return false;

            ChannelRateInfos.RemoveAll(R => R.VenueID == lInfo.VenueID && R.ChannelID == lInfo.ChannelID && R.ChannelPropertyID == lInfo.ChannelPropertyID && R.RateNameID == lInfo.RateNameID);
            ChannelRateInfos.Add(lInfo);
            syncChannelRates(lInfo.VenueID, lInfo.ChannelID);
            return true;
        }

        public bool RemoveChannelManagementRates2(int pChannelID, int pVenueID, int pChannelPropertyID)
        {
            int lRemoved = ChannelRateInfos.RemoveAll(R => R.VenueID == pVenueID && R.ChannelID == pChannelID && R.ChannelPropertyID == pChannelPropertyID);
            syncChannelRates(pVenueID, pChannelID);
            return lRemoved > 0;
        }

        /// <summary>
        /// Removes the channel's rate names that no channel property of it sells any more.
        /// </summary>
        public bool RemoveChannelManagementRateCodes(int pChannelID, int pVenueID)
        {
            return RateNames.RemoveAll(R => R.VenueID == pVenueID && R.ChannelID == pChannelID
                && !ChannelRateInfos.Any(I => I.VenueID == pVenueID && I.ChannelID == pChannelID && I.RateNameID == R.RateNameID)) > 0;
        }

        public bool UpdateChannelVenueRateInfoOwnWebsite(byte[] pData, int pChannelID, int pVenueID, string pRate1Name, string pRate2Name, string pRate3Name, string pRate4Name,
            bool pPkgRate, bool pPkgRate2, bool pPkgRate3, bool pPkgRate4)
        {
            SdlVenueChannel lInfo = fromBytes<SdlVenueChannel>(pData);
            SdlVenueChannel lChannel = findVenueChannel(pVenueID, pChannelID);
            if (lChannel == null)
                return false;

            lChannel.CurrencyNumber = lInfo.CurrencyNumber;
            lChannel.CurrencySymbol = lInfo.CurrencySymbol;
            lChannel.RateNameID = lInfo.RateNameID;
            lChannel.RateNameID2 = lInfo.RateNameID2;
            lChannel.RateNameID3 = lInfo.RateNameID3;
            lChannel.RateNameID4 = lInfo.RateNameID4;
            lChannel.RateName = lInfo.RateName;
            lChannel.RateName2 = lInfo.RateName2;
            lChannel.RateName3 = lInfo.RateName3;
            lChannel.RateName4 = lInfo.RateName4;
            lChannel.IncludedPriceText = lInfo.IncludedPriceText;
            lChannel.IncludedPriceText2 = lInfo.IncludedPriceText2;
            lChannel.IncludedPriceText3 = lInfo.IncludedPriceText3;
            lChannel.IncludedPriceText4 = lInfo.IncludedPriceText4;
            return true;
        }

        #endregion

        #region Products

        public bool ProductTypeExists(int pChannelID, int pVenueID, string pType, int pProductTypeID, out int pCRSProductTypeID)
        {
            SdlProductType lType = ProductTypes.Find(P => P.VenueID == pVenueID && P.ChannelID == pChannelID && P.Type == pType && P.ProductTypeID != pProductTypeID);
            pCRSProductTypeID = lType == null ? -1 : lType.ProductTypeID;
            return lType != null;
        }

        public bool UploadProductTypeInfo(byte[] pData, out int pProductTypeID)
        {
            SdlProductType lType = fromBytes<SdlProductType>(pData);
            if (ProductTypes.RemoveAll(P => P.ProductTypeID == lType.ProductTypeID) == 0)
                lType.ProductTypeID = ++mLastID;
            ProductTypes.Add(lType);
            pProductTypeID = lType.ProductTypeID;
            return true;
        }

        public bool UploadProductInfo(byte[] pData, out int pProductID)
        {
            SdlProduct lProduct = fromBytes<SdlProduct>(pData);
            if (Products.RemoveAll(P => P.ProductID == lProduct.ProductID) == 0)
                lProduct.ProductID = ++mLastID;
            Products.Add(lProduct);
            pProductID = lProduct.ProductID;
            return true;
        }

        public bool DownloadVenueProducts(int pVenueID, out byte[] pData)
        {
            pData = toBytes(Products.Where(P => P.VenueID == pVenueID).ToArray());
            return holdsVenue(pVenueID);
        }

        #endregion

        #region Rate rules

        public bool UploadRateRules(byte[] pData)
        {
            List<RateRule> lRules = fromBytes<List<RateRule>>(pData);
            DateTime lCreated = DateTime.Now;
            foreach (RateRule lRule in lRules)
            {
                RateRules.Add(new RateRule.Rule
                {
                    RateRuleID = ++mLastID,
                    DateCreated = lCreated,
                    VenueID = lRule.VenueID,
                    ChannelID = lRule.ChannelID,
                    ProductTypeID = lRule.ProductTypeID,
                    PublicRateID = lRule.PublicRateID,
                    CompanyRateID = lRule.CompanyRateID,
                    RuleType = (int)lRule.Type,
                    RuleValue = lRule.Value,
                    OffsetType = lRule.OffsetType,
                    FromDate = lRule.FromDate,
                    ToDate = lRule.ToDate,
                    IsActive = lRule.IsActive,
                    // Sending a rule on to an online channel marks it as sent.
                    Updated = lRule.Updated || SdlUtils.SdlCache.IsOnlineChannel(lRule.ChannelID),
                    Guid = lRule.Guid
                });
            }
            return lRules.Count > 0;
        }

        /// <summary>
        /// The venue's active rules for the channel and public rate.
        /// </summary>
        public bool GetVenueChannelRateRules(int pVenueID, int pChannelID, int pPublicRateID, out byte[] pData)
        {
            pData = toBytes(RateRules.Where(R => R.VenueID == pVenueID && R.ChannelID == pChannelID && R.PublicRateID == pPublicRateID && R.IsActive).ToArray());
            return holdsVenue(pVenueID);
        }

        /// <summary>
        /// Deletes the given rules, or with pDelete false marks them inactive.
        /// </summary>
        public bool DeleteRateRules(byte[] pData, bool pDelete)
        {
            List<int> lIDs = fromBytes<List<RateRule.Rule>>(pData).Select(R => R.RateRuleID).ToList();
            List<RateRule.Rule> lRules = RateRules.FindAll(R => lIDs.Contains(R.RateRuleID));
            foreach (RateRule.Rule lRule in lRules)
            {
                if (pDelete)
                    RateRules.Remove(lRule);
                else
                    lRule.IsActive = false;
            }
            return lRules.Count > 0;
        }

        public bool GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID, out byte[] pData)
        {
            pData = toBytes(policySetups(pVenueID, pChannelPropertyID, pChannelID));
            return holdsVenue(pVenueID);
        }

        public bool GetPolicySetups1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            BDCUploadStruct lProperty = findProperty(pChannelPropertyID);
            pData = lProperty == null ? null : toBytes(policySetups(pVenueID, pChannelPropertyID, lProperty.ChannelProperty.ChannelID));
            return lProperty != null;
        }

        #endregion

        #region Reservations

        public bool UploadReservationInfo(byte[] pData, out int pCRSID)
        {
            SdlReservation lReservation = fromBytes<SdlReservation>(pData);
            Reservations.RemoveAll(R => R.VenueID == lReservation.VenueID && R.ReservationID == lReservation.ReservationID);
            lReservation.CRSID = pCRSID = ++mLastID;
            Reservations.Add(lReservation);
            return true;
        }

        public bool DeleteAllReservations(int pVenueID)
        {
            return Reservations.RemoveAll(R => R.VenueID == pVenueID) > 0;
        }

        /// <summary>
        /// The reasons Airbnb offers for cancelling a reservation that the CRS holds and that is not cancelled.
        /// </summary>
        public bool GetAirBNBCancelReasons(int pVenueID, int pChannelPropertyID, string pWebResNumber, out byte[] pData)
        {
            SdlReservation lReservation = findReservation(pVenueID, pChannelPropertyID, pWebResNumber);
            pData = lReservation == null || lReservation.IsCancelled ? null : toBytes(AirbnbCancelReasons);
            return pData != null;
        }

        public bool CancelChannelReservation(byte[] pData, out string pMessage)
        {
            CancelChannelRes lCancel = fromBytes<CancelChannelRes>(pData);
            SdlReservation lReservation = findReservation(lCancel.VenueID, lCancel.ChannelPropertyID, lCancel.WebResNumber);

            if (lReservation == null || lReservation.IsCancelled)
            {
                pMessage = "Reservation " + lCancel.WebResNumber + " not found";
                return false;
            }
            if (!AirbnbCancelReasons.Any(R => R.Code == lCancel.ReasonCode))
            {
                pMessage = "Cancel reason " + lCancel.ReasonCode + " is not known";
                return false;
            }

            lReservation.IsCancelled = true;
            lReservation.CancelReasonCode = lCancel.ReasonCode;
            pMessage = "Reservation " + lCancel.WebResNumber + " cancelled";
            return true;
        }

        #endregion

        #region Channel properties

        /// <summary>
        /// Keeps the property with its contact names and payment types; a new property gets the next ID.
        /// </summary>
        public bool UploadBookingComRoomTypeInfoNew(byte[] pData, out string pMessage)
        {
            BDCUploadStruct lUpload = fromBytes<BDCUploadStruct>(pData);
            BDCUploadStruct lHeld = findProperty(lUpload.ChannelProperty.ChannelPropertyID);

            if (lHeld == null)
                lUpload.ChannelProperty.ChannelPropertyID = ++mLastID;
            else
            {
                ChannelProperties.Remove(lHeld);
                if (lUpload.PaymentTypes == null)
                    lUpload.PaymentTypes = lHeld.PaymentTypes;
            }

            ChannelProperties.Add(lUpload);
            pMessage = "Property " + lUpload.ChannelProperty.PropertyName + " uploaded";
            return true;
        }

        public bool DownloadChannelPropertyInfo(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = toBytes(ChannelProperties.Where(P => P.VenueID == pVenueID && P.ChannelProperty.ChannelID == pChannelID).Select(P => P.ChannelProperty).ToArray());
            return holdsVenue(pVenueID);
        }

        public bool DownloadChannelProperty(int pChannelPropertyID, out byte[] pData)
        {
            BDCUploadStruct lProperty = findProperty(pChannelPropertyID);
            pData = lProperty == null ? null : toBytes(lProperty.ChannelProperty);
            return lProperty != null;
        }

        public bool PullBookingComHotel(int pVenueID, string pHotelCode, out byte[] pData, out string pMessage)
        {
            BDCUploadStruct lProperty = ChannelProperties.Find(P => P.VenueID == pVenueID && !string.IsNullOrEmpty(pHotelCode) && P.ChannelProperty.HotelCode == pHotelCode);
            pData = null;
            pMessage = string.Empty;

            if (lProperty == null)
            {
                pMessage = "Hotel code " + pHotelCode + " is not known";
                return false;
            }

            pData = toBytes(new PropertyInfoStruct
            {
                VenueID = lProperty.VenueID,
                ChannelPropertyID = lProperty.ChannelProperty.ChannelPropertyID,
                HotelCode = lProperty.ChannelProperty.HotelCode,
                PropertyName = lProperty.ChannelProperty.PropertyName
            });
            return true;
        }

        public bool GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            BDCUploadStruct lProperty = findProperty(pChannelPropertyID);
            return lProperty != null && lProperty.VenueID == pVenueID && lProperty.ChannelProperty.ChannelID == pChannelID && lProperty.ChannelProperty.CAPIAuthorised;
        }

        public bool GetHotelCode1(int pChannelPropertyID, out string pHotelCode)
        {
            BDCUploadStruct lProperty = findProperty(pChannelPropertyID);
            pHotelCode = lProperty == null ? string.Empty : lProperty.ChannelProperty.HotelCode;
            return lProperty != null;
        }

        /// <summary>
        /// True when the property's status is the one checked for; the message names its status.
        /// </summary>
        public bool CheckBookingComVenueStatus2(int pChannelPropertyID, string pCheckType, out string pMessage)
        {
            BDCUploadStruct lProperty = findProperty(pChannelPropertyID);
            if (lProperty == null)
            {
                pMessage = "Channel property " + pChannelPropertyID + " not found";
                return false;
            }

            pMessage = lProperty.ChannelProperty.PropertyName + " is " + lProperty.ChannelProperty.Status;
            return lProperty.ChannelProperty.Status == pCheckType;
        }

        public bool UploadBookingComRateInfo1(int pChannelPropertyID, out string pMessage)
        {
            if (findProperty(pChannelPropertyID) == null)
            {
                pMessage = "Channel property " + pChannelPropertyID + " not found";
                return false;
            }

            int lRates = ChannelRateInfos.Count(R => R.ChannelPropertyID == pChannelPropertyID);
            pMessage = lRates == 0 ? "No rates uploaded for channel property " + pChannelPropertyID : lRates + " rate(s) sent";
            return lRates > 0;
        }

        public bool GetBDCPromotions1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = toBytes(Promotions.FindAll(P => P.VenueID == pVenueID && P.ChannelPropertyID == pChannelPropertyID));
            return findProperty(pChannelPropertyID) != null;
        }

        /// <summary>
        /// The uploaded promotions replace those held for their venue and channel property.
        /// </summary>
        public bool UploadBDCPromotions(byte[] pData, out string pMessage)
        {
            List<BDCPromotion> lPromotions = fromBytes<List<BDCPromotion>>(pData);
            BDCPromotion lUnknown = lPromotions.Find(P => findProperty(P.ChannelPropertyID) == null);
            if (lUnknown != null)
            {
                pMessage = "Channel property " + lUnknown.ChannelPropertyID + " not found";
                return false;
            }

            foreach (BDCPromotion lPromotion in lPromotions)
            {
                Promotions.RemoveAll(P => P.VenueID == lPromotion.VenueID && P.ChannelPropertyID == lPromotion.ChannelPropertyID);
                if (lPromotion.PromotionID <= 0)
                    lPromotion.PromotionID = ++mLastID;
            }
            Promotions.AddRange(lPromotions);
            pMessage = lPromotions.Count + " promotion(s) uploaded";
            return true;
        }

        public bool GetBDCOpportunities1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = toBytes(Opportunities.FindAll(O => O.VenueID == pVenueID && O.ChannelPropertyID == pChannelPropertyID));
            return findProperty(pChannelPropertyID) != null;
        }

        public bool UploadOpportunity(byte[] pData, out string pMessage)
        {
            BDCOpportunity lOpportunity = fromBytes<BDCOpportunity>(pData);
            if (findProperty(lOpportunity.ChannelPropertyID) == null)
            {
                pMessage = "Channel property " + lOpportunity.ChannelPropertyID + " not found";
                return false;
            }

            if (Opportunities.RemoveAll(O => O.OpportunityID == lOpportunity.OpportunityID) == 0)
                lOpportunity.OpportunityID = ++mLastID;
            Opportunities.Add(lOpportunity);
            pMessage = "Opportunity " + lOpportunity.Title + " uploaded";
            return true;
        }

        #endregion

        #region Room types and images

        public bool DownloadRoomTypes(int pVenueID, out byte[] pData)
        {
            pData = toBytes(RoomTypes.FindAll(R => R.VenueID == pVenueID));
            return holdsVenue(pVenueID);
        }

        public bool UploadRoomTypeInfo(byte[] pData, out string pMessage)
        {
            SdlRoomType lRoomType = fromBytes<SdlRoomType>(pData);
            BDCUploadStruct lProperty = findProperty(lRoomType.ChannelPropertyID);
            if (lProperty == null)
            {
                pMessage = "Channel property " + lRoomType.ChannelPropertyID + " not found";
                return false;
            }

            // Booking.com hands out the room code when the room type is created on its property.
            if (lProperty.ChannelProperty.ChannelID == (int)SdlUtils.Enums.ChannelID.BookingCom && string.IsNullOrEmpty(lRoomType.BookingComRoomCode))
                lRoomType.BookingComRoomCode = (++mLastID).ToString();

            RoomTypes.RemoveAll(R => R.VenueID == lRoomType.VenueID && R.ProductTypeID == lRoomType.ProductTypeID);
            RoomTypes.Add(lRoomType);
            pMessage = "Room type " + lRoomType.ProductTypeName + " uploaded";
            return true;
        }

        public bool DeleteRoomType(int pChannelPropertyID, int pProductTypeID, out string pMessage)
        {
            if (findProperty(pChannelPropertyID) == null)
            {
                pMessage = "Channel property " + pChannelPropertyID + " not found";
                return false;
            }

            pMessage = RoomTypes.RemoveAll(R => R.ChannelPropertyID == pChannelPropertyID && R.ProductTypeID == pProductTypeID) + " room type(s) removed";
            return true;
        }

        /// <summary>
        /// Adds a gallery image, or puts a room type image in its place.
        /// </summary>
        public bool UploadWebImageInfo(byte[] pData)
        {
            SdlWebImage lImage = fromBytes<SdlWebImage>(pData);
            if (!lImage.IsGalleryImage)
                WebImages.RemoveAll(I => !I.IsGalleryImage && I.VenueID == lImage.VenueID && I.ProductTypeID == lImage.ProductTypeID && I.ImageField == lImage.ImageField);
            WebImages.Add(lImage);
            return true;
        }

        public bool DownloadGalleryImages(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = toBytes(WebImages.FindAll(I => I.IsGalleryImage && I.VenueID == pVenueID && I.ChannelPropertyID == pChannelPropertyID));
            return holdsVenue(pVenueID);
        }

        public bool DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            return WebImages.RemoveAll(I => I.IsGalleryImage && I.VenueID == pVenueID && I.ChannelPropertyID == pChannelPropertyID) > 0;
        }

        public bool DownloadRoomTypeImages(int pVenueID, out byte[] pData)
        {
            pData = toBytes(WebImages.FindAll(I => !I.IsGalleryImage && I.VenueID == pVenueID));
            return holdsVenue(pVenueID);
        }

        #endregion

        private bool holdsVenue(int pVenueID)
        {
            return Venues.Any(V => V.VenueID == pVenueID) || VenueChannels.Any(C => C.mVenueChannel.VenueID == pVenueID);
        }

        private SdlVenueChannel findVenueChannel(int pVenueID, int pChannelID)
        {
            return VenueChannels.FirstOrDefault(C => C.mVenueChannel.VenueID == pVenueID && C.mChannel.ChannelID == pChannelID).mVenueChannel;
        }

        private string channelName(int pVenueID, int pChannelID)
        {
            return VenueChannels.FirstOrDefault(C => C.mVenueChannel.VenueID == pVenueID && C.mChannel.ChannelID == pChannelID).mChannel?.Name ?? pChannelID.ToString();
        }

        private BDCUploadStruct findProperty(int pChannelPropertyID)
        {
            return ChannelProperties.Find(P => P.ChannelProperty.ChannelPropertyID == pChannelPropertyID);
        }

        private SdlReservation findReservation(int pVenueID, int pChannelPropertyID, string pWebResNumber)
        {
            return Reservations.Find(R => R.VenueID == pVenueID && R.ChannelPropertyID == pChannelPropertyID && R.WebResNumber == pWebResNumber);
        }

        /// <summary>
        /// The venue channel sells the rates that its channel properties have rate info for.
        /// </summary>
        private void syncChannelRates(int pVenueID, int pChannelID)
        {
            SdlVenueChannel lChannel = findVenueChannel(pVenueID, pChannelID);
            if (lChannel != null)
                lChannel.Rates = ChannelRateInfos.Where(R => R.VenueID == pVenueID && R.ChannelID == pChannelID).Select(R => R.RateNameID).Distinct()
                    .Select(ID => new VenueChannelRatesStruct { RateNameID = ID }).ToList();
        }

        /// <summary>
        /// One policy setup for each rate uploaded for the channel property and each room type on it.
        /// </summary>
        private List<SdlRoomType.PolicySetup> policySetups(int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            return (from lRate in ChannelRateInfos
                    where lRate.VenueID == pVenueID && lRate.ChannelID == pChannelID && lRate.ChannelPropertyID == pChannelPropertyID
                    from lRoomType in RoomTypes
                    where lRoomType.VenueID == pVenueID && lRoomType.ChannelPropertyID == pChannelPropertyID
                    select new SdlRoomType.PolicySetup { RateNameID = lRate.RateNameID, ProductTypeID = lRoomType.ProductTypeID }).ToList();
        }

        private static string imageKey(string pTable, string pField, int pKeyID, int pKeyID2, string pKey3)
        {
            return string.Join("|", pTable, pField, pKeyID, pKeyID2, pKey3);
        }

        private static byte[] toBytes(object pData)
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(lStream, pData);
                return lStream.ToArray();
            }
        }

        private static T fromBytes<T>(byte[] pData)
        {
            using (MemoryStream lStream = new MemoryStream(pData))
            {
                return (T)new BinaryFormatter().Deserialize(lStream);
            }
        }
    }
}
