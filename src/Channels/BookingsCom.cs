/*
 * Wraps the channel-manager calls made through SdlCache.PMS2WEB for the BookingCom and AirBNB
 * channel types. The list and struct reads call the service and receive a byte array. They rebuild
 * it with BinaryFormatter through CRSSerializationBinder and convert each SPMS2CRS item to its
 * local counterpart with a Map method. Writes do the reverse: they map to SPMS2CRS types,
 * serialize to bytes and pass them to the service. The room type and gallery methods instead
 * combine SdlCache product types with data from Rooms and ChannelProperty, and the room type
 * details GetRoomTypes builds are what UploadRoomTypes takes back. Most methods log a failure and
 * return an empty or default result, or false with the exception text in pMessage, while
 * GetRoomTypes, GetGalleryImages, GetRoomTypeMatch and UploadGalleryImages rethrow it wrapped, and
 * UploadRoomTypes has no handler at all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SBase;
using SPMS2CRS.SdlDB;
using SdlUtils;
using SdlUtils.Structs;
using ChannelManagement.Classes;

namespace ChannelManagement.Channels
{
    /// <summary>
    /// Static-only class with no fields of its own, so each method depends only on its arguments
    /// and on the shared SdlCache.
    /// </summary>
    public class BookingsCom
    {
        #region Booking.com Functions
        /// <summary>
        /// Fetches property details for pHotelCode. When the service returns true, its bytes are
        /// deserialized into a PropertyInfoStruct. When it returns false, the freshly constructed
        /// struct comes back unchanged and pMessage holds the service's text. An exception also
        /// returns the empty struct, after logging, with ex.Message in pMessage.
        /// </summary>
        public static PropertyInfoStruct PullHotel(int pVenueID, int pChannelPropertyID, string pHotelCode, out string pMessage)
        {
            // Created up front so that every exit path, including the catch, has a struct to
            // return.
            PropertyInfoStruct vPropertyInfo = new PropertyInfoStruct();
            pMessage = string.Empty;

            try
            {
                byte[] vBinPropertyInfo;

                // The service's out message replaces the empty default whether the call succeeds
                // or fails.
                if (SdlCache.PMS2WEB.PullBookingComHotel(pVenueID, pHotelCode, out vBinPropertyInfo, out pMessage))
                {
                    using (MemoryStream ms = new MemoryStream(vBinPropertyInfo))
                    {
                        // Deserialization goes through CRSSerializationBinder, which controls how
                        // type names in the stream are bound to types on this side.
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                        // If the stream holds a different type, the cast throws, and the catch
                        // below turns that into a logged error and the empty struct.
                        vPropertyInfo = (PropertyInfoStruct)bf.Deserialize(ms);
                    }
                }
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return vPropertyInfo;
        }

        /// <summary>
        /// Loads promotions for a venue and channel property. A false service return, an empty list
        /// or any exception all yield an empty result, so callers can't tell a failure from having
        /// no promotions; only the log shows the difference.
        /// </summary>
        public static List<BDCPromotion> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
        {
            List<BDCPromotion> vBDCPromotions = new List<BDCPromotion>();

            try
            {
                byte[] vBDCPromotionsBytes;

                if (SdlCache.PMS2WEB.GetBDCPromotions1(pVenueID, pChannelPropertyID, out vBDCPromotionsBytes))
                {
                    List<SPMS2CRS.BDCPromotion> vPromList = null;

                    using (MemoryStream ms = new MemoryStream(vBDCPromotionsBytes))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                        vPromList = (List<SPMS2CRS.BDCPromotion>)bf.Deserialize(ms);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(vPromList))
                    {
                        for (int i = 0; i < vPromList.Count; i++)
                        {
                            // One local promotion per service item, kept in the service's order.
                            vBDCPromotions.Add(BDCPromotion.Map(vPromList[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return vBDCPromotions;
        }

        /// <summary>
        /// Sends a promotions list to the service. Local items are mapped to SPMS2CRS.BDCPromotion,
        /// serialized together as one List, and handed over, with pMessage filled by the service.
        /// An empty input is not rejected: an empty list is still serialized and uploaded.
        /// </summary>
        public static bool UploadBDCPromotions(List<BDCPromotion> pBDCPromotions, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                // Built even when the input has no items, so the service receives a serialized
                // list rather than null bytes.
                List<SPMS2CRS.BDCPromotion> vBDCPromotions = new List<SPMS2CRS.BDCPromotion>();

                if (!SdlCache.ListIsNullOrEmpty(pBDCPromotions))
                {
                    for (int i = 0; i < pBDCPromotions.Count; i++)
                    {
                        vBDCPromotions.Add(BDCPromotion.Map(pBDCPromotions[i]));
                    }
                }

                byte[] vBDCPromotionsBytes = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, vBDCPromotions);
                    // ToArray copies the written bytes out of the stream before the using block
                    // disposes it.
                    vBDCPromotionsBytes = ms.ToArray();
                }

                // The service's boolean is returned as-is; the trailing return false is reached
                // only through the catch.
                return SdlCache.PMS2WEB.UploadBDCPromotions(vBDCPromotionsBytes, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return false;
        }

        /// <summary>
        /// Same read pattern as GetBDCPromotions, applied to opportunities. Any failure gives an
        /// empty list with only a log entry.
        /// </summary>
        public static List<BDCOpportunity> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
        {
            List<BDCOpportunity> vBDCOpportunities = new List<BDCOpportunity>();

            try
            {
                byte[] vBDCOpportunitiesBytes;

                if (SdlCache.PMS2WEB.GetBDCOpportunities1(pVenueID, pChannelPropertyID, out vBDCOpportunitiesBytes))
                {
                    List<SPMS2CRS.BDCOpportunity> vOppList = null;

                    using (MemoryStream ms = new MemoryStream(vBDCOpportunitiesBytes))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                        vOppList = (List<SPMS2CRS.BDCOpportunity>)bf.Deserialize(ms);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(vOppList))
                    {
                        for (int i = 0; i < vOppList.Count; i++)
                        {
                            vBDCOpportunities.Add(BDCOpportunity.Map(vOppList[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return vBDCOpportunities;
        }//Get_BDCOpportunities()

        /// <summary>
        /// Uploads a single opportunity. The one mapped SPMS2CRS.BDCOpportunity object is
        /// serialized on its own, so the bytes hold one object, not a list as in
        /// UploadBDCPromotions.
        /// </summary>
        public static bool UploadOpportunity(BDCOpportunity pBDCOpportunity, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                SPMS2CRS.BDCOpportunity vUploadOpportunity = BDCOpportunity.Map(pBDCOpportunity);

                byte[] vBDCUploadOpportunityBytes = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, vUploadOpportunity);
                    vBDCUploadOpportunityBytes = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadOpportunity(vBDCUploadOpportunityBytes, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return false;
        }//UploadOpportunity

        /// <summary>
        /// Asks the service whether the venue, channel and channel property combination is
        /// authorised. An exception is logged and reported as false, the same as a refusal.
        /// </summary>
        public static bool GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                return SdlCache.PMS2WEB.GetCAPIAuthorised(pVenueID, pChannelID, pChannelPropertyID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return false;
        }//Get_CAPIAuthorised()

        /// <summary>
        /// Returns the hotel code stored for a channel property. The service's boolean result is
        /// discarded, so the returned string is whatever the service wrote into the out value,
        /// starting from the empty string.
        /// </summary>
        public static string GetHotelCode(int pChannelPropertyID)
        {
            string vHotelCode = string.Empty;

            try
            {
                SdlCache.PMS2WEB.GetHotelCode1(pChannelPropertyID, out vHotelCode);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return vHotelCode;
        }//GetHotelCode()

        /// <summary>
        /// Pushes a channel property's room type information. For the BookingCom channel it first
        /// validates the interface user and property name through checkMinREQD. It then collects
        /// the payment type names to send, packs them with the user's names and the mapped property
        /// into a BDCUploadStruct, and serializes and sends that. pMessage ends up holding the
        /// validation text, the service's message or ex.Message.
        /// </summary>
        public static bool UploadChannelRoomTypeInfo(Classes.ChannelProperty pChannelProperty, int pInterfaceUserID, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                // Starts as a new SdlUser so that channels other than BookingCom, which skip
                // checkMinREQD, pass the null test below. For those channels the first and last
                // names are whatever a fresh SdlUser holds.
                SdlUser vInterfaceUser = new SdlUser();

                // Short-circuit: checkMinREQD runs only for BookingCom. It returns true only when
                // it found the user, so a passed check also means a non-null user. The null test
                // still matters because checkMinREQD sets its out user to null before the lookup.
                if ((pChannelProperty.ChannelID == (int)Channel.ChannelTypes.BookingCom && !checkMinREQD(pChannelProperty, pInterfaceUserID, out vInterfaceUser, out pMessage)) || vInterfaceUser == null)
                {
                    return false;
                }

                // Only payment types with both IsActive and DispSelection set are sent, by Name.
                // For example, of three types where one is inactive and one has DispSelection
                // false, only one name is uploaded.
                List<SdlPaymentType> vPaymentTypes = SdlCache.PaymentTypes;
                List<string> vBDCPaymentTypes = new List<string>();
                foreach (SdlPaymentType pt in vPaymentTypes)
                {
                    if (pt.IsActive && pt.DispSelection)
                    {
                        vBDCPaymentTypes.Add(pt.Name);
                    }
                }

                // The venue comes from the channel property itself, and ChannelProperty.Map
                // converts the local property for the upload struct.
                BDCUploadStruct vPropertyToUpload = new BDCUploadStruct()
                {
                    VenueID = pChannelProperty.VenueID,
                    GeneralFirstname = vInterfaceUser.Firstname,
                    GeneralLastname = vInterfaceUser.Lastname,
                    PaymentTypes = vBDCPaymentTypes,
                    ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
                };

                byte[] vBDCUploadPropertyBytes = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, vPropertyToUpload);
                    vBDCUploadPropertyBytes = ms.ToArray();
                }

                // The service's result and message are returned directly.
                return SdlCache.PMS2WEB.UploadBookingComRoomTypeInfoNew(vBDCUploadPropertyBytes, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return false;
        }

        /// <summary>
        /// Validates what a BookingCom upload needs and collects every problem instead of stopping
        /// at the first. It requires a positive interface user ID that resolves to a user with
        /// first and last names, and a property name. Messages are joined by newlines and, when
        /// there are any, followed by a blank line and a retry prompt. For example, user ID 0 with
        /// no property name gives "Interface user not Specified", a newline, "Property name not
        /// Specified", then the prompt, and returns false.
        /// </summary>
        private static bool checkMinREQD(Classes.ChannelProperty pChannelProperty, int pInterfaceUserID, out SdlUser pInterfaceUser, out string pMessage)
        {
            // Cleared first so a failed check never hands back a stale user.
            // UploadChannelRoomTypeInfo and UploadGalleryImages test this value for null as well
            // as the return value.
            pInterfaceUser = null;
            pMessage = string.Empty;

            // Records whether a message has been written yet, so every later message gets a
            // newline separator and the first never does.
            bool Error = false;

            if (pInterfaceUserID <= 0)
            {
                // Error is still false at this first check, so no separator comes before this
                // message.
                if (Error) { pMessage += "\n"; }
                pMessage += "Interface user not Specified";
                Error = true;
            }
            else
            {
                // Looks in the cached user list first.
                pInterfaceUser = SdlCache.GetUserFromUserID(pInterfaceUserID);

                if (pInterfaceUser == null)
                {
                    // On a cache miss, every user is reloaded and SdlCache.Users is replaced, so a
                    // user added since the cache was filled can still be found. The refreshed list
                    // is what every other reader of SdlCache sees afterwards.
                    SdlCache.Users = SdlUsers.LoadAll();
                    pInterfaceUser = SdlCache.GetUserFromUserID(pInterfaceUserID);
                    if (pInterfaceUser == null)
                    {
                        if (Error) { pMessage += "\n"; }
                        pMessage += "Interface user not found";
                        Error = true;
                    }
                }

                // The name checks run only for a found user, so a missing user is reported as not
                // found without the name messages.
                if (pInterfaceUser != null)
                {
                    if (string.IsNullOrEmpty(pInterfaceUser.Firstname))
                    {
                        if (Error) { pMessage += "\n"; }
                        pMessage += "Interface user first name not Specified";
                        Error = true;
                    }
                    if (string.IsNullOrEmpty(pInterfaceUser.Lastname))
                    {
                        if (Error) { pMessage += "\n"; }
                        pMessage += "Interface user last name not Specified";
                        Error = true;
                    }
                }
            }

            // Checked regardless of the user results, so a missing property name is reported
            // alongside any user problems.
            if (string.IsNullOrEmpty(pChannelProperty.PropertyName))
            {
                if (Error) { pMessage += "\n"; }
                pMessage += "Property name not Specified";
                Error = true;
            }

            // Appended once after all checks, so the prompt appears a single time at the end.
            if (!string.IsNullOrEmpty(pMessage)) { pMessage += "\n\nPlease update these details and try again"; }

            // Success depends only on the message being empty; the Error flag only controls the
            // separators.
            return string.IsNullOrEmpty(pMessage);
        }//check_minREQD()

        /// <summary>
        /// Only the channel property ID is passed, so the service works out the rates from that ID
        /// alone. Exceptions become false with ex.Message.
        /// </summary>
        public static bool UploadBookingComRateInfo(int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                return SdlCache.PMS2WEB.UploadBookingComRateInfo1(pChannelPropertyID, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return false;
        }//Upload_BookingComRateInfo()

        /// <summary>
        /// pCheckType is passed through unchanged; both the result and the message text come from
        /// the service.
        /// </summary>
        public static bool CheckBookingComVenueStatus(int pChannelPropertyID, string pCheckType, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                return SdlCache.PMS2WEB.CheckBookingComVenueStatus2(pChannelPropertyID, pCheckType, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return false;
        }//CheckBookingComVenueStatus()

        /// <summary>
        /// Downloads all channel properties for a venue and channel. Unlike the list reads above,
        /// it receives an array of SPMS2CRS.ChannelProperty and checks it for null or zero length
        /// itself before mapping each element. Failures give an empty list.
        /// </summary>
        public static List<Classes.ChannelProperty> GetChannelProperties(int pVenueID, int pChannelID)
        {
            List<Classes.ChannelProperty> vChannelProperties = new List<Classes.ChannelProperty>();

            try
            {
                byte[] vChannelPropertiesBytes = null;

                if (SdlCache.PMS2WEB.DownloadChannelPropertyInfo(pVenueID, pChannelID, out vChannelPropertiesBytes))
                {
                    SPMS2CRS.ChannelProperty[] vChannelPropArray = null;

                    using (MemoryStream ms = new MemoryStream(vChannelPropertiesBytes))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                        vChannelPropArray = (SPMS2CRS.ChannelProperty[])bf.Deserialize(ms);
                    }

                    if (vChannelPropArray != null && vChannelPropArray.Length > 0)
                    {
                        for (int i = 0; i < vChannelPropArray.Length; i++)
                        {
                            vChannelProperties.Add(Classes.ChannelProperty.Map(vChannelPropArray[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return vChannelProperties;

        }//GetChannelProperties()

        /// <summary>
        /// Loads policy setups and fills in their display names. Service items are mapped with
        /// PolicySetup.Map, then RateName and ProductTypeName are looked up by ID. Items whose rate
        /// name ID and product type ID are both positive are deduplicated on that pair, with the
        /// first one kept; items with either ID zero or negative are always kept.
        /// </summary>
        public static List<WebRoomType.PolicySetup> GetPolicySetups(int pVenueID, int pChannelPropertyID)
        {
            List<WebRoomType.PolicySetup> vPolicySetups = new List<WebRoomType.PolicySetup>();

            try
            {
                byte[] vPoliciesBytes;

                if (SdlCache.PMS2WEB.GetPolicySetups1(pVenueID, pChannelPropertyID, out vPoliciesBytes))
                {
                    List<SPMS2CRS.SdlRoomType.PolicySetup> vPolList = null;

                    using (MemoryStream ms = new MemoryStream(vPoliciesBytes))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                        vPolList = (List<SPMS2CRS.SdlRoomType.PolicySetup>)bf.Deserialize(ms);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(vPolList))
                    {
                        // Per-call lookup lists. Each rate name or product type found in SdlCache
                        // is remembered here, so a repeated ID is resolved from these lists before
                        // going back to the cache.
                        List<SdhRateName> vRateNames = new List<SdhRateName>();
                        List<SdhProductType> vPTs = new List<SdhProductType>();

                        for (int i = 0; i < vPolList.Count; i++)
                        {
                            // For example, two items with rate name 5 and product type 7 give one
                            // setup, while two items with rate name 0 and product type 7 give two.
                            // The check scans all setups already built, so its cost grows with the
                            // square of the list length.
                            if (vPolList[i].RateNameID > 0 && vPolList[i].ProductTypeID > 0 && vPolicySetups.Any(P => P.RateNameID == vPolList[i].RateNameID && P.ProductTypeID == vPolList[i].ProductTypeID)) { continue; }

                            // Map runs before the name lookups, so a name found below overwrites
                            // the mapped field, and when a lookup fails the mapped value stays.
                            WebRoomType.PolicySetup newPolicySetup = WebRoomType.PolicySetup.Map(vPolList[i]);

                            if (vPolList[i].RateNameID > 0)
                            {
                                SdhRateName vRN = vRateNames.Find(R => R.RateNameID == vPolList[i].RateNameID);
                                // A remembered entry with a non-positive ID counts as a miss and
                                // falls through to the cache lookup.
                                if (vRN == null || vRN.RateNameID <= 0)
                                {
                                    // Rate names are searched in the SdlCache.RateNames list
                                    // directly, while product types below go through
                                    // SdlCache.GetProductType.
                                    vRN = SdlCache.RateNames.Find(R => R.RateNameID == vPolList[i].RateNameID);
                                    // Only valid rate names are remembered, so an ID missing from
                                    // the cache is looked up again for each item that uses it.
                                    if (vRN != null && vRN.RateNameID > 0)
                                    {
                                        vRateNames.Add(vRN);

                                        newPolicySetup.RateName = vRN.Name;
                                    }
                                }
                                else
                                {
                                    newPolicySetup.RateName = vRN.Name;
                                }
                            }

                            // Same two-level lookup for the product type name, with
                            // SdlCache.GetProductType as the second level.
                            if (vPolList[i].ProductTypeID > 0)
                            {
                                SdhProductType vPT = vPTs.Find(P => P.ProductTypeID == vPolList[i].ProductTypeID);
                                if (vPT == null || vPT.ProductTypeID <= 0)
                                {
                                    vPT = SdlCache.GetProductType(vPolList[i].ProductTypeID);
                                    if (vPT != null && vPT.ProductTypeID > 0)
                                    {
                                        vPTs.Add(vPT);

                                        newPolicySetup.ProductTypeName = vPT.Name;
                                    }
                                }
                                else
                                {
                                    newPolicySetup.ProductTypeName = vPT.Name;
                                }
                            }

                            // Added after naming so the duplicate check above sees this setup when
                            // later items are processed.
                            vPolicySetups.Add(newPolicySetup);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return vPolicySetups;
        }//GetPolicySetups()

        /// <summary>
        /// Builds the room type editing list for a venue and channel. Each active product type of
        /// the RoomType kind in SdlCache.ProductTypes yields one entry. If the venue's web room
        /// types hold a record for it, that record's settings, facilities and bed setups are
        /// copied; otherwise defaults are used. Each entry gets four image slots from
        /// Rooms.GetRoomTypeImages. Exceptions are logged and rethrown wrapped.
        /// </summary>
        public static List<BookingComRoomTypeDetails> GetRoomTypes(int pVenueID, int pChannelID)
        {
            List<BookingComRoomTypeDetails> vChannelRoomTypes = new List<BookingComRoomTypeDetails>();

            try
            {
                // Both lists are fetched once and then searched for each product type.
                List<RoomTypeImageStruct> vRoomTypeImages = Rooms.GetRoomTypeImages();
                List<SPMS2CRS.SdlRoomType> vRoomType = Rooms.GetRoomTypesFromWeb(pVenueID);

                // A null product type cache returns an empty list instead of failing.
                if (SdlCache.ProductTypes != null)
                {
                    foreach (SdhProductType PT in SdlCache.ProductTypes)
                    {
                        // Inactive types and types of other kinds are left out entirely, so they
                        // never reach UploadRoomTypes through this list.
                        if (!PT.IsActive || PT.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomType) { continue; }

                        RoomTypeImageStruct vThisRoomTypeImages = vRoomTypeImages.Find(R => R.ProductTypeID == PT.ProductTypeID);

                        // A null result marks a product type with no web room type yet and selects
                        // the defaults branch.
                        SPMS2CRS.SdlRoomType vChannelRT = vRoomType.Find(R => R.ProductTypeID == PT.ProductTypeID);

                        // This initial value is replaced in both branches.
                        BookingsCom.BookingComRoomTypeDetails thisChannelRoomType = new BookingComRoomTypeDetails();

                        if (vChannelRT == null)
                        {
                            // Defaults for a new room type: RoomType 1, zero counts, limits and
                            // price, empty strings, and empty facility and bed lists. Only the
                            // name, description and maximum guests come from the product type.
                            thisChannelRoomType = new BookingComRoomTypeDetails()
                            {
                                ProductTypeID = PT.ProductTypeID,
                                Name = PT.Name,
                                Description = PT.Description,
                                RoomType = 1,
                                RoomCount = 0,
                                ChannelTypeName = string.Empty,
                                MaxGuests = PT.MaxPax,
                                ChildPolicy = string.Empty,
                                FloorSize = 0,
                                Smoking = false,
                                Facilities = new List<WebRoomType.RoomTypeFacility>(),
                                BedSetups = new List<WebRoomType.RoomTypeBedSetup>(),
                                AllowRTBLeadTime = false,
                                AllowRTBMaxNights = false,
                                BookingLeadTime = 0,
                                DefaultPrice = 0,
                                MaxDaysNotice = 0,
                                MaxNights = 0,
                                MinNights = 0,
                                TurnoverDays = 0
                            };

                            // Four fixed slots in Image1 to Image4 order. A slot whose image or
                            // thumbnail is missing gets BDCTagID -1 and a null Base64Image, so
                            // slot positions stay stable; UploadRoomTypes names images by their
                            // position.
                            var vImages = new List<ChannelManagementStructs.ImageStruct>();

                            vImages.Add(new ChannelManagementStructs.ImageStruct()
                            {
                                BDCTagID = vThisRoomTypeImages.Image1 == null || vThisRoomTypeImages.Image1.ImageThumb == null ? -1 : vThisRoomTypeImages.Image1.BDCTagID,
                                Base64Image = vThisRoomTypeImages.Image1 == null || vThisRoomTypeImages.Image1.ImageThumb == null ? null : vThisRoomTypeImages.Image1.ImageThumb.ToBase64String()
                            });
                            vImages.Add(new ChannelManagementStructs.ImageStruct()
                            {
                                BDCTagID = vThisRoomTypeImages.Image2 == null || vThisRoomTypeImages.Image2.ImageThumb == null ? -1 : vThisRoomTypeImages.Image2.BDCTagID,
                                Base64Image = vThisRoomTypeImages.Image2 == null || vThisRoomTypeImages.Image2.ImageThumb == null ? null : vThisRoomTypeImages.Image2.ImageThumb.ToBase64String()
                            });
                            vImages.Add(new ChannelManagementStructs.ImageStruct()
                            {
                                BDCTagID = vThisRoomTypeImages.Image3 == null || vThisRoomTypeImages.Image3.ImageThumb == null ? -1 : vThisRoomTypeImages.Image3.BDCTagID,
                                Base64Image = vThisRoomTypeImages.Image3 == null || vThisRoomTypeImages.Image3.ImageThumb == null ? null : vThisRoomTypeImages.Image3.ImageThumb.ToBase64String()
                            });
                            vImages.Add(new ChannelManagementStructs.ImageStruct()
                            {
                                BDCTagID = vThisRoomTypeImages.Image4 == null || vThisRoomTypeImages.Image4.ImageThumb == null ? -1 : vThisRoomTypeImages.Image4.BDCTagID,
                                Base64Image = vThisRoomTypeImages.Image4 == null || vThisRoomTypeImages.Image4.ImageThumb == null ? null : vThisRoomTypeImages.Image4.ImageThumb.ToBase64String()
                            });

                            thisChannelRoomType.Images = vImages;
                        }
                        else
                        {
                            // For an existing record, Name still comes from the product type while
                            // Description and the limits come from the web record. RoomCount is 0
                            // here too, so every entry returned has RoomCount 0.
                            thisChannelRoomType = new BookingComRoomTypeDetails()
                            {
                                ProductTypeID = PT.ProductTypeID,
                                Name = PT.Name,
                                Description = vChannelRT.ProductTypeDescription,
                                RoomCount = 0,
                                MaxGuests = vChannelRT.MaxPax,
                                MaxPaxChild1 = vChannelRT.MaxPaxChild1,
                                MaxPaxChild2 = vChannelRT.MaxPaxChild2,
                                MaxPaxChild3 = vChannelRT.MaxPaxChild3,
                                ChildPolicy = vChannelRT.ChildPolicy,
                                FloorSize = vChannelRT.FloorSize,
                                Smoking = vChannelRT.Smoking,
                                Facilities = new List<WebRoomType.RoomTypeFacility>(),
                                BedSetups = new List<WebRoomType.RoomTypeBedSetup>(),
                                AllowRTBLeadTime = vChannelRT.AllowRTBLeadTime,
                                AllowRTBMaxNights = vChannelRT.AllowRTBMaxNights,
                                BookingLeadTime = vChannelRT.BookingLeadTime,
                                DefaultPrice = vChannelRT.DefaultPrice,
                                MaxDaysNotice = vChannelRT.MaxDaysNotice,
                                MaxNights = vChannelRT.MaxNights,
                                MinNights = vChannelRT.MinNights,
                                TurnoverDays = vChannelRT.TurnoverDays
                            };

                            // Same four-slot construction as in the defaults branch.
                            var vImages = new List<ChannelManagementStructs.ImageStruct>();

                            vImages.Add(new ChannelManagementStructs.ImageStruct()
                            {
                                BDCTagID = vThisRoomTypeImages.Image1 == null || vThisRoomTypeImages.Image1.ImageThumb == null ? -1 : vThisRoomTypeImages.Image1.BDCTagID,
                                Base64Image = vThisRoomTypeImages.Image1 == null || vThisRoomTypeImages.Image1.ImageThumb == null ? null : vThisRoomTypeImages.Image1.ImageThumb.ToBase64String()
                            });
                            vImages.Add(new ChannelManagementStructs.ImageStruct()
                            {
                                BDCTagID = vThisRoomTypeImages.Image2 == null || vThisRoomTypeImages.Image2.ImageThumb == null ? -1 : vThisRoomTypeImages.Image2.BDCTagID,
                                Base64Image = vThisRoomTypeImages.Image2 == null || vThisRoomTypeImages.Image2.ImageThumb == null ? null : vThisRoomTypeImages.Image2.ImageThumb.ToBase64String()
                            });
                            vImages.Add(new ChannelManagementStructs.ImageStruct()
                            {
                                BDCTagID = vThisRoomTypeImages.Image3 == null || vThisRoomTypeImages.Image3.ImageThumb == null ? -1 : vThisRoomTypeImages.Image3.BDCTagID,
                                Base64Image = vThisRoomTypeImages.Image3 == null || vThisRoomTypeImages.Image3.ImageThumb == null ? null : vThisRoomTypeImages.Image3.ImageThumb.ToBase64String()
                            });
                            vImages.Add(new ChannelManagementStructs.ImageStruct()
                            {
                                BDCTagID = vThisRoomTypeImages.Image4 == null || vThisRoomTypeImages.Image4.ImageThumb == null ? -1 : vThisRoomTypeImages.Image4.BDCTagID,
                                Base64Image = vThisRoomTypeImages.Image4 == null || vThisRoomTypeImages.Image4.ImageThumb == null ? null : vThisRoomTypeImages.Image4.ImageThumb.ToBase64String()
                            });
                            thisChannelRoomType.Images = vImages;

                            // BookingCom fills RoomType and the channel name, and AirBNB fills the
                            // category description and the channel name; both fall back to
                            // ProductTypeName when their channel name is empty. For any other
                            // channel, RoomType stays 0 and ChannelTypeName stays null, the struct
                            // defaults.
                            switch (pChannelID)
                            {
                                case (int)Channel.ChannelTypes.BookingCom:
                                    thisChannelRoomType.RoomType = vChannelRT.BookingComRoomTypeID;
                                    thisChannelRoomType.ChannelTypeName = string.IsNullOrEmpty(vChannelRT.BookingComName) ? vChannelRT.ProductTypeName : vChannelRT.BookingComName;
                                    break;
                                case (int)Channel.ChannelTypes.AirBNB:
                                    thisChannelRoomType.ChannelTypeDescription = vChannelRT.AirBNBCategory;
                                    thisChannelRoomType.ChannelTypeName = string.IsNullOrEmpty(vChannelRT.AirBNBName) ? vChannelRT.ProductTypeName : vChannelRT.AirBNBName;
                                    break;
                                default:
                                    break;
                            }

                            // Facilities and bed setups are mapped item by item into the empty
                            // lists created in the initializer above.
                            vChannelRT.Facilities.ForEach(R => thisChannelRoomType.Facilities.Add(WebRoomType.RoomTypeFacility.Map(R)));
                            vChannelRT.BedSetups.ForEach(R => thisChannelRoomType.BedSetups.Add(WebRoomType.RoomTypeBedSetup.Map(R)));
                        }

                        vChannelRoomTypes.Add(thisChannelRoomType);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                // Unlike the service reads above, a failure here reaches the caller as an
                // exception that wraps the original.
                throw new Exception("Could not get Room types for BookingCom channel", ex);
            }

            return vChannelRoomTypes;
        }//Get_BookingComRoomTypes()

        /// <summary>
        /// Loads the stored gallery images for a channel property and pads the list to 16 entries.
        /// Each stored image becomes a struct with its Base64 data, main flag and BDCTagID, and the
        /// BDCTagID is also used as its ImageID. For example, 5 stored images give 11 placeholders
        /// with IDs of -1 and an empty Base64Image, while 16 or more stored images are returned as
        /// they are.
        /// </summary>
        public static List<ChannelManagementStructs.ImageStruct> GetGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            List<ChannelManagementStructs.ImageStruct> vImageStructs = new List<ChannelManagementStructs.ImageStruct>();

            try
            {
                var vDbImages = ChannelProperty.LoadGalleryImages(pVenueID, pChannelPropertyID);

                foreach (SdlImage vImage in vDbImages)
                {
                    vImageStructs.Add(new ChannelManagementStructs.ImageStruct()
                    {
                        ImageID = vImage.BDCTagID,
                        BDCTagID = vImage.BDCTagID,
                        Base64Image = vImage.Image.ToBase64String(),
                        IsMain = vImage.IsMain
                    });
                }

                // Placeholders have an empty Base64Image, which UploadGalleryImages skips, so a
                // padded list can be passed back without creating blank images.
                if (vImageStructs.Count <= 16)
                {
                    int Count = 16 - vImageStructs.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        vImageStructs.Add(new ChannelManagementStructs.ImageStruct()
                        {
                            ImageID = -1,
                            BDCTagID = -1,
                            Base64Image = string.Empty,
                            IsMain = false
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                // Failures are logged and rethrown wrapped.
                throw new Exception("Could not get gallery images for booking com channel", ex);
            }

            return vImageStructs;
        }//Get_BookingComGalleryImages()

        /// <summary>
        /// Pairs the caller's channel room types with local room types. Each active, 24-hour
        /// RoomType product type is checked against the first venue web room type with the same
        /// product type ID. Channel room types with an equal BookingComRoomCode get that
        /// ProductTypeID written into them. Local types left unmatched that have at least one
        /// active product are returned in LordaliaWebRoomTypes.
        /// </summary>
        public static BookingComRoomTypeMapping GetRoomTypeMatch(List<WebRoomType> pChannelRoomTypes, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            BookingComRoomTypeMapping toReturn = new BookingComRoomTypeMapping();

            // LordaliaWebRoomTypes is always a list; ChannelRoomTypes is replaced below by the
            // caller's list.
            toReturn.LordaliaWebRoomTypes = new List<WebRoomType>();
            toReturn.ChannelRoomTypes = new List<WebRoomType>();

            try
            {
                List<WebRoomType> vWebRoomTypes = Rooms.GetWebRoomTypes(pVenueID);

                foreach (SdhProductType T in SdlCache.ProductTypes)
                {
                    // Inactive, non-RoomType and non-24-hour product types are skipped before any
                    // matching.
                    if (!T.IsActive || T.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomType || T.Is24Hours == false) { continue; }

                    bool Found = false;

                    // With no channel room types or no web room types nothing can match, so every
                    // remaining type with an active product is reported as unmatched.
                    if (!SdlCache.ListIsNullOrEmpty(pChannelRoomTypes) && !SdlCache.ListIsNullOrEmpty(vWebRoomTypes))
                    {
                        foreach (WebRoomType R in vWebRoomTypes)
                        {
                            // Only the first web room type with this product type ID is examined;
                            // the break at the end of this block ends the scan whether or not a
                            // code matched.
                            if (R.ProductTypeID == T.ProductTypeID)
                            {
                                // For BookingCom, a web room type tied to a different channel
                                // property counts as found, which keeps it out of this property's
                                // unmatched list. A ChannelPropertyID of 0 or less falls through
                                // to code matching.
                                if (pChannelID == (int)Channel.ChannelTypes.BookingCom && R.ChannelPropertyID > 0 && R.ChannelPropertyID != pChannelPropertyID)
                                {
                                    Found = true; break;
                                }
                                // A web room type without a room code can't match and stays
                                // unmatched.
                                if (!string.IsNullOrEmpty(R.BookingComRoomCode))
                                {
                                    for (int i = 0; i < pChannelRoomTypes.Count; i++)
                                    {
                                        if (pChannelRoomTypes[i].BookingComRoomCode == R.BookingComRoomCode)
                                        {
                                            // Writes into the caller's object, so the caller's
                                            // list sees the matched ID; only the first channel
                                            // room type with this code is set.
                                            pChannelRoomTypes[i].ProductTypeID = R.ProductTypeID;
                                            Found = true; break;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // An unmatched type is listed only if at least one active product uses it; the
                    // type conditions repeat those of the skip test above.
                    if (!Found && SdlCache.Products.Any(Prod => Prod.ProductTypeID == T.ProductTypeID && (Prod.IsActive == true))
                        && T.IsActive && T.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.RoomType && T.Is24Hours == true)
                    {
                        WebRoomType newWebRoomType = new WebRoomType();

                        newWebRoomType.ProductTypeName = T.Name;
                        newWebRoomType.ProductTypeID = T.ProductTypeID;

                        toReturn.LordaliaWebRoomTypes.Add(newWebRoomType);
                    }
                }

                // The same list reference the caller passed in, not a copy.
                toReturn.ChannelRoomTypes = pChannelRoomTypes;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw new Exception("Could not get gallery images for booking com channel", ex);
            }

            return toReturn;
        }

        /// <summary>
        /// Replaces the gallery of a channel property and can also send the property to the
        /// channel. All stored gallery images are deleted first, then each entry with Base64 data
        /// is converted to a bitmap and saved. When pUploadToBookingCom is set, the property is
        /// reloaded, checked by checkMinREQD against the active venue's interface user, and
        /// uploaded through ChannelProperty.UploadChannelVenueInfo.
        /// </summary>
        public static bool UploadGalleryImages(List<ChannelManagementStructs.ImageStruct> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToBookingCom, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                // The delete comes before the uploads, so a failure partway through leaves only
                // the images saved so far, and the previous gallery is not restored.
                ChannelProperty.DeleteGalleryImages(pVenueID, pChannelPropertyID);

                for (int i = 0; i < pImages.Count; i++)
                {
                    // Placeholder entries from GetGalleryImages have an empty Base64Image and are
                    // skipped here.
                    if (!string.IsNullOrEmpty(pImages[i].Base64Image))
                    {
                        if (!ChannelProperty.UploadGalleryImage(
                            new SdlImage()
                            {
                                Image = pImages[i].Base64Image.Base64StringToBitmap(),
                                ImageID = pImages[i].ImageID,
                                BDCTagID = pImages[i].BDCTagID,
                                IsGalleryImage = true,
                                IsMain = pImages[i].IsMain
                            },
                            pVenueID,
                            pChannelPropertyID))
                        {
                            // Returns false with pMessage still empty, so a failed image save
                            // comes with no message text.
                            return false;
                        }
                    }
                }

                if (pUploadToBookingCom)
                {
                    // Reloaded from storage rather than taken from the caller, so the upload uses
                    // the saved property.
                    Classes.ChannelProperty vBookingComChannelProperty = ChannelProperty.LoadChannelProperty(pChannelPropertyID);
                    SdlUser vInterfaceUser = null;

                    // Uses SdlCache.ActiveVenue's interface user, not an argument; on failure
                    // pMessage holds the checkMinREQD messages.
                    if (!checkMinREQD(vBookingComChannelProperty, SdlCache.ActiveVenue.InterfaceUserID, out vInterfaceUser, out pMessage) || vInterfaceUser == null)
                    {
                        return false;
                    }

                    List<SdlPaymentType> vPaymentTypes = SdlCache.PaymentTypes;
                    List<string> vBDCPaymentTypes = new List<string>();
                    foreach (SdlPaymentType pt in vPaymentTypes)
                    {
                        if (pt.IsActive && pt.DispSelection)
                        {
                            vBDCPaymentTypes.Add(pt.Name);
                        }
                    }

                    // Passed by ref, so UploadChannelVenueInfo may replace the local property. The
                    // names come from the validated interface user.
                    return ChannelProperty.UploadChannelVenueInfo(ref vBookingComChannelProperty, vInterfaceUser.Firstname, vInterfaceUser.Lastname, null, pActiveUserID, out pMessage);
                }

                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                // Exceptions are logged and rethrown wrapped, so this path never returns false.
                throw new Exception("Could not upload gallery images for booking com channel", ex);
            }
        }//Upload_ChannelGalleryImages()

        /// <summary>
        /// Applies edited room type details to a channel property. An entry with RoomCount above
        /// zero is written as a web room type, reusing the venue's existing record for that product
        /// type when there is one, and its images are uploaded. An entry with RoomCount zero or
        /// less is removed from the property. Processing stops at the first failure with Result
        /// false, and earlier entries stay applied. With no try block, exceptions reach the caller.
        /// </summary>
        public static ResponseStruct UploadRoomTypes(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            string Message = string.Empty, vError = string.Empty;


            // Loaded once; each entry is matched to it by product type ID with FirstOrDefault.
            List<WebRoomType> vWebRoomTypes = Rooms.GetWebRoomTypes(pVenueID);


            foreach (BookingComRoomTypeDetails R in pRoomTypes)
            {
                // GetRoomTypes sets RoomCount 0 on every entry, so a list passed back from it
                // unchanged would remove every room type from the property.
                if (R.RoomCount > 0)
                {
                    WebRoomType vRoomType = vWebRoomTypes.FirstOrDefault(P => P.ProductTypeID == R.ProductTypeID);
                    // With no existing record, a new one starts with only the product type ID;
                    // every other field is set below.
                    if (vRoomType == null)
                    {
                        vRoomType = new WebRoomType();
                        vRoomType.ProductTypeID = R.ProductTypeID;
                    }

                    // DisplaySequence is reset to 0 on every upload, and ProductTypeName is always
                    // reread from the product type rather than taken from the details.
                    vRoomType.DisplaySequence = 0;
                    vRoomType.ProductTypeName = SdhProductTypes.getProductType(R.ProductTypeID).Name;
                    vRoomType.VenueID = pVenueID;
                    vRoomType.MaxPax = R.MaxGuests;

                    vRoomType.MaxPaxChild1 = R.MaxPaxChild1;
                    vRoomType.MaxPaxChild2 = R.MaxPaxChild2;
                    vRoomType.MaxPaxChild3 = R.MaxPaxChild3;

                    // Reverses the channel switch in GetRoomTypes: BookingCom stores the channel
                    // name and room type ID, AirBNB stores the name and category, and other
                    // channels set neither.
                    switch (pChannelID)
                    {
                        case (int)Channel.ChannelTypes.BookingCom:
                            vRoomType.BookingComName = R.ChannelTypeName;
                            vRoomType.BookingComRoomTypeID = R.RoomType;
                            break;
                        case (int)Channel.ChannelTypes.AirBNB:
                            vRoomType.AirBNBName = R.ChannelTypeName;
                            vRoomType.AirBNBCategory = R.ChannelTypeDescription;
                            break;
                        default:
                            break;
                    }

                    // The detail's lists are assigned by reference, not copied.
                    vRoomType.Facilities = R.Facilities;
                    vRoomType.ChildPolicy = R.ChildPolicy;
                    vRoomType.FloorSize = R.FloorSize;
                    vRoomType.Smoking = R.Smoking;
                    vRoomType.BedSetups = R.BedSetups;
                    vRoomType.AllowRTBLeadTime = R.AllowRTBLeadTime;
                    vRoomType.AllowRTBMaxNights = R.AllowRTBMaxNights;
                    vRoomType.BookingLeadTime = R.BookingLeadTime;
                    vRoomType.DefaultPrice = R.DefaultPrice;
                    vRoomType.MaxDaysNotice = R.MaxDaysNotice;
                    vRoomType.MaxNights = R.MaxNights;
                    vRoomType.MinNights = R.MinNights;
                    vRoomType.TurnoverDays = R.TurnoverDays;
                    // Ties the record to this channel property; GetRoomTypeMatch treats a positive
                    // value that differs from the property being matched as belonging to another
                    // property.
                    vRoomType.ChannelPropertyID = pChannelPropertyID;

                    // Sent with an empty RoomTypeImageStruct whose ProductTypeID is 0; the images
                    // go up separately below.
                    if (!ChannelProperty.UploadRoomTypeInfo(vRoomType, new RoomTypeImageStruct() { ProductTypeID = 0 }, out vError))
                    {
                        return new ResponseStruct()
                        {
                            ID = -1,
                            Result = false,
                            MessageText = "Could not upload room types, Failed while Uploading Room Type Info,\r\n" + vError + ",\r\n please try again !",
                            CaptionText = string.Empty
                        };
                    }

                    // Slot i is stored under "Image" plus i+1, so the slot order from GetRoomTypes
                    // maps to Image1 to Image4; for example, the third slot is uploaded as Image3.
                    for (int i = 0; i < R.Images.Count; i++)
                    {
                        SdlImage img = new SdlImage
                        {
                            Image = R.Images[i].Base64Image.Base64StringToBitmap(),
                            BDCTagID = R.Images[i].BDCTagID,
                            IsMain = R.Images[i].IsMain
                        };
                        if (!ChannelProperty.UploadRoomTypeImage(img, pVenueID, R.ProductTypeID, "Image" + (i + 1)))
                        {
                            return new ResponseStruct()
                            {
                                ID = -1,
                                Result = false,
                                MessageText = "Could not upload room type image" + (i + 1) + ", Failed while Uploading Room Type Info,\r\n" + vError + ",\r\n please try again !",
                                CaptionText = string.Empty
                            };
                        }
                    }
                }
                else
                {
                    // Called for every entry with no rooms, whether or not the type is currently
                    // on the property; the returned vError goes into the failure text.
                    if (!ChannelProperty.RemoveRoomTypeFromProperty(pChannelPropertyID, R.ProductTypeID, out vError))
                    {
                        return new ResponseStruct()
                        {
                            ID = -1,
                            Result = false,
                            MessageText = "Could not upload room types, Failed while Uploading Room Type Info,\r\n" + vError + ",\r\n please try again !",
                            CaptionText = string.Empty
                        };
                    }
                }
            }
            // Success also carries ID -1, so callers tell the outcomes apart by Result.
            return new ResponseStruct()
            {
                ID = -1,
                Result = true,
                MessageText = string.Empty,
                CaptionText = string.Empty
            };
        }// UploadRoomTypes()

        /// <summary>
        /// Fetches the cancel reasons for the reservation pWebResNumber, using the same byte,
        /// binder and Map pattern as the other reads. Failures are logged and return an empty list.
        /// </summary>
        public static List<AirbnbCancelReason> GetAirbnbCancelReasons(int pVenueID, int pChannelPropertyID, string pWebResNumber)
        {
            List<AirbnbCancelReason> vAirbnbCancelReasons = new List<AirbnbCancelReason>();

            try
            {
                byte[] vAirbnbCancelReasonsBin;

                if (SdlCache.PMS2WEB.GetAirBNBCancelReasons(pVenueID, pChannelPropertyID, pWebResNumber, out vAirbnbCancelReasonsBin))
                {
                    List<SPMS2CRS.AirbnbCancelReason> vAirbnbCancelReasonsList = null;

                    using (MemoryStream ms = new MemoryStream(vAirbnbCancelReasonsBin))
                    {
                        BinaryFormatter bf = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                        vAirbnbCancelReasonsList = (List<SPMS2CRS.AirbnbCancelReason>)bf.Deserialize(ms);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(vAirbnbCancelReasonsList))
                    {
                        foreach (SPMS2CRS.AirbnbCancelReason vRes in vAirbnbCancelReasonsList)
                        {
                            vAirbnbCancelReasons.Add(AirbnbCancelReason.Map(vRes));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return vAirbnbCancelReasons;

        }

        /// <summary>
        /// Maps the cancellation request, serializes the single SPMS2CRS.CancelChannelRes and sends
        /// it. The service's result and message are returned, and an exception gives false with
        /// ex.Message.
        /// </summary>
        public static bool CancelChannelReservation(CancelChannelRes pCancelChannelRes, out string pMessage)
        {
            pMessage = string.Empty;

            try
            {
                SPMS2CRS.CancelChannelRes vCancelChannelRes = CancelChannelRes.Map(pCancelChannelRes);

                byte[] vCancelChannelResBin = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, vCancelChannelRes);
                    vCancelChannelResBin = ms.ToArray();
                }

                return SdlCache.PMS2WEB.CancelChannelReservation(vCancelChannelResBin, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.ERROR);
            }

            return false;
        }//Upload_CancelAirbnb_Reservation

        #endregion Booking.com Functions

        #region Structs

        /// <summary>
        /// Editable room type record passed from GetRoomTypes to UploadRoomTypes. Copies of the
        /// struct keep separate value fields, but they share the same Images, Facilities and
        /// BedSetups lists.
        /// </summary>
        public struct BookingComRoomTypeDetails
        {
            public int ProductTypeID;
            public string Name;
            public string Description;
            /// <summary>
            /// Channel-side name. GetRoomTypes falls back to ProductTypeName when the channel name
            /// is empty and leaves it empty for new room types.
            /// </summary>
            public string ChannelTypeName;
            public string ChannelTypeDescription;
            /// <summary>
            /// Holds the BookingCom room type ID for existing records, 1 for room types with no web
            /// record yet, and 0 for other channels.
            /// </summary>
            public int RoomType;
            /// <summary>
            /// In UploadRoomTypes, a value above 0 uploads the type and any other value removes it.
            /// </summary>
            public int RoomCount;
            public int MaxGuests;
            public int MaxPaxChild1;
            public int MaxPaxChild2;
            public int MaxPaxChild3;
            /// <summary>
            /// Four slots in Image1 to Image4 order when built by GetRoomTypes; an empty slot has
            /// BDCTagID -1.
            /// </summary>
            public List<ChannelManagementStructs.ImageStruct> Images;
            public string ChildPolicy;
            public double FloorSize;
            public bool Smoking;
            public List<WebRoomType.RoomTypeFacility> Facilities;
            public List<WebRoomType.RoomTypeBedSetup> BedSetups;
            public int MinNights;
            public int MaxNights;
            public int BookingLeadTime;
            public int MaxDaysNotice;
            public int TurnoverDays;
            public decimal DefaultPrice;
            public bool AllowRTBMaxNights;
            public bool AllowRTBLeadTime;
        }

        /// <summary>
        /// Result of GetRoomTypeMatch.
        /// </summary>
        public struct BookingComRoomTypeMapping
        {
            /// <summary>
            /// Local room types with no channel match, holding only ProductTypeID and
            /// ProductTypeName.
            /// </summary>
            public List<WebRoomType> LordaliaWebRoomTypes;
            /// <summary>
            /// The caller's channel room types, with ProductTypeID set wherever a
            /// BookingComRoomCode matched.
            /// </summary>
            public List<WebRoomType> ChannelRoomTypes;
        }

        #endregion Structs
    }
}
