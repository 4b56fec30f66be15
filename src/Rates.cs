/*
 * Reads and writes a venue's channel rate setup and pushes it to a remote service through
 * SdlCache.PMS2WEB, with each payload serialized by BinaryFormatter. A Rates instance is tied to
 * one venue, channel and channel property. The venue-channel info found in its constructor decides
 * whether a method uses the own-website layout of four rate slots or per-rate channel manager
 * records. Uploading a rate sends its name, then each month's values from the current month on;
 * package rates first get their extra products and two "Package Extras" categories set up
 * remotely. Static members split, regroup and deactivate rate rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using System.Data.SqlTypes;

using SBase;
using SdlUtils;
using SPMS2CRS;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace ChannelManagement
{
    /// <summary>
    /// Instance state is set once in the constructor and read by the instance methods. The
    /// own-website branch of UploadVenueChannelRates overwrites mChannelID with the channel
    /// record's own ID, and later calls on the same object then use that value.
    /// </summary>
    public class Rates
    {
        /// <summary>
        /// Venue-channel pairing for the requested channel, taken from the venue's channel list.
        /// GetVenueChannelRates checks mChannel and mVenueChannel inside it for null. The upload
        /// and selection methods read them without that check.
        /// </summary>
        private SPMS2CRS.VenueChannelInfo mVenueChannelInfo;


        private int mVenueID;
        private int mChannelID;
        /// <summary>
        /// Passed when removing, updating or fetching channel rates and rules; -1 when the caller
        /// gives no property.
        /// </summary>
        private int mChannelPropertyID;


        public Rates(int pVenueID, int pChannelID, int pChannelPropertyID = -1)
        {
            // Loads the venue's channels and keeps the first whose channel ID equals pChannelID.
            // If none matches, FirstOrDefault leaves the type's default value here.
            mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            mVenueID = pVenueID;
            mChannelID = pChannelID;
            mChannelPropertyID = pChannelPropertyID;

        }

        /// <summary>
        /// Builds the rate picker list from the cached rate names. The first entry is always
        /// "&lt;None&gt;" with ID -1, which the other methods treat as an empty slot. A rate is
        /// listed only if it is active, is not the on-request rate, is accepted for this channel
        /// when it is a package, and is not conference-only. When the cache is null, only
        /// "&lt;None&gt;" comes back.
        /// </summary>
        public List<ComboStruct> GetChannelRateSelection()
        {
            List<ComboStruct> lPackages = new List<ComboStruct>();
            lPackages.Add(new ComboStruct() { ID = -1, Text = "<None>" });
            if (SdlCache.RateNames != null)
            {
                foreach (SdlUtils.SdhRateName rate in SdlCache.RateNames)
                {
                    // The on-request rate is left out even when it is active.
                    if (rate.IsActive && rate.RateNameID != (int)RateType.onRequest)
                    {
                        // Non-package rates pass straight through. Package rates must be accepted
                        // by IsValidChannelPackage for this channel's own-website flag.
                        if (!rate.IsPackage || SdhRateNames.IsValidChannelPackage(rate.RateNameID, mVenueChannelInfo.mChannel.OwnWebsiteChannel))
                        {

                            // Both the record's ConfOnlyRate flag and SdhRateNames.IsConfOnlyRate
                            // must be false, so a rate marked conference-only by either source is
                            // left out.
                            if (!rate.ConfOnlyRate && !SdhRateNames.IsConfOnlyRate(rate.RateNameID))
                            {
                                lPackages.Add(new ComboStruct() { ID = rate.RateNameID, Text = rate.Name });
                            }
                        }
                    }

                }
            }

            return lPackages;
        }

        /// <summary>
        /// Returns the rate slots shown for this channel, each with a display name, a public rate
        /// ID and included price text. Own-website channels with a venue channel record get exactly
        /// four slots, from the RateNameID to RateNameID4 fields. Other channels, except Connect,
        /// get one slot per stored VenueChannelRatesStruct. In every other case, including a null
        /// channel or venue channel, a single slot holds the active venue's default reservation
        /// rate. Any exception is logged and rethrown wrapped.
        /// </summary>
        public List<RatesSetup> GetVenueChannelRates()
        {
            List<RatesSetup> lRates = new List<RatesSetup>();

            try
            {
                int lRateNameID = -1;
                string lIncludedText = string.Empty, lPackageName = string.Empty;
                if (mVenueChannelInfo.mChannel != null && mVenueChannelInfo.mVenueChannel != null && mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                {
                    // IDs of zero or below are mapped to -1, the same value as the "<None>" entry,
                    // so an unset slot shows as no rate. Example: RateNameID 0 gives PublictRateID
                    // -1, while RateNameID 14 stays 14.
                    lRateNameID = mVenueChannelInfo.mVenueChannel.RateNameID <= 0 ? -1 : mVenueChannelInfo.mVenueChannel.RateNameID;
                    // A null included-price text becomes an empty string, so the slot never
                    // carries null.
                    lIncludedText = string.IsNullOrEmpty(mVenueChannelInfo.mVenueChannel.IncludedPriceText) ? string.Empty : mVenueChannelInfo.mVenueChannel.IncludedPriceText;
                    // Slot names are fixed as "Rate 1" to "Rate 4" in this order. The own-website
                    // branch of UploadVenueChannelRates reads the slots back by index 0 to 3 in
                    // the same order.
                    lRates.Add(new RatesSetup() { RateName = "Rate 1", PublictRateID = lRateNameID, IncludedPriceText = lIncludedText });

                    lRateNameID = mVenueChannelInfo.mVenueChannel.RateNameID2 <= 0 ? -1 : mVenueChannelInfo.mVenueChannel.RateNameID2;
                    lIncludedText = string.IsNullOrEmpty(mVenueChannelInfo.mVenueChannel.IncludedPriceText2) ? string.Empty : mVenueChannelInfo.mVenueChannel.IncludedPriceText2;
                    lRates.Add(new RatesSetup() { RateName = "Rate 2", PublictRateID = lRateNameID, IncludedPriceText = lIncludedText });

                    lRateNameID = mVenueChannelInfo.mVenueChannel.RateNameID3 <= 0 ? -1 : mVenueChannelInfo.mVenueChannel.RateNameID3;
                    lIncludedText = string.IsNullOrEmpty(mVenueChannelInfo.mVenueChannel.IncludedPriceText3) ? string.Empty : mVenueChannelInfo.mVenueChannel.IncludedPriceText3;
                    lRates.Add(new RatesSetup() { RateName = "Rate 3", PublictRateID = lRateNameID, IncludedPriceText = lIncludedText });

                    lRateNameID = mVenueChannelInfo.mVenueChannel.RateNameID4 <= 0 ? -1 : mVenueChannelInfo.mVenueChannel.RateNameID4;
                    lIncludedText = string.IsNullOrEmpty(mVenueChannelInfo.mVenueChannel.IncludedPriceText4) ? string.Empty : mVenueChannelInfo.mVenueChannel.IncludedPriceText4;
                    lRates.Add(new RatesSetup() { RateName = "Rate 4", PublictRateID = lRateNameID, IncludedPriceText = lIncludedText });

                }
                else if (mVenueChannelInfo.mChannel != null && mVenueChannelInfo.mVenueChannel != null &&
                    !SdlCache.ListIsNullOrEmpty<VenueChannelRatesStruct>(mVenueChannelInfo.mVenueChannel.Rates) && mVenueChannelInfo.mChannel.ChannelID != (int)ChannelID.Connect)
                {
                    // Reached only when the stored rate list is non-empty and the channel is not
                    // Connect. These slots always get empty included price text.
                    foreach (VenueChannelRatesStruct lRateStruct in mVenueChannelInfo.mVenueChannel.Rates)
                    {
                        lRateNameID = lRateStruct.RateNameID <= 0 ? -1 : lRateStruct.RateNameID;

                        // The number comes from the count before the add, so slots are numbered
                        // from 1 in list order. Example: three stored rates give "Rate 1", "Rate
                        // 2" and "Rate 3".
                        lRates.Add(new RatesSetup() { RateName = "Rate " + (lRates.Count + 1).ToString(), PublictRateID = lRateNameID, IncludedPriceText = string.Empty });
                    }
                }
                else
                {
                    lIncludedText = string.Empty;
                    // In the fallback slot, the venue's default reservation rate is used as it is,
                    // without the -1 mapping the other branches apply.
                    lRateNameID = SdlCache.ActiveVenue.DefaultReservationRateNameID;

                    lRates.Add(new RatesSetup() { RateName = "Rate " + (lRates.Count + 1).ToString(), PublictRateID = lRateNameID, IncludedPriceText = lIncludedText });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged first, then rethrown wrapped, so callers see the
                // original as InnerException.
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not Get Venue Channel Rates", ex);
            }

            return lRates;
        }


        /// <summary>
        /// Saves the slots the user picked in pRatesSetup to the remote service and returns a
        /// ResponseStruct whose message can be shown to the user. For other channels, existing
        /// channel management rates are removed; each chosen rate is then checked, uploaded once
        /// per distinct ID and paired with a channel manager record. For own-website channels, all
        /// four slots go into one SdlVenueChannel record after package slots are validated and
        /// their products uploaded. Validation failures return early with a specific message, and
        /// other failures become a generic one.
        /// </summary>
        public ResponseStruct UploadVenueChannelRates(List<RatesSetup> pRatesSetup, int pActiveUserID)
        {
            // The response starts as success and each failure path replaces it. The final check
            // swaps in the generic message only when no specific one was set.
            ResponseStruct lResponse = new ResponseStruct() { Result = true, MessageText = "Channel Rates uploaded successfully !" };

            try
            {
                string lRateName, lRateDesc;
                bool lIsPackage, lUploaded;
                // Overall outcome. It stays true unless an upload fails, and it decides both the
                // activity log entry and the generic failure message at the end.
                bool lResult = true;
                // Rate name IDs already sent during this call, so a rate chosen in two slots is
                // uploaded only once.
                List<int> lUploadedRateNameIDs = new List<int>();
                bool lResidualVariables = false;
                List<int> lPkgProds;
                // Remote IDs of the untaxed and taxed package extras categories. They stay -1
                // until createCRSPackageCategories first fills them, then are reused for later
                // package rates in the same call.
                int lCRSExtrasTypeID = -1, lCRSExtrasTaxedTypeID = -1;
                int lCRSProductTypeID;
                SdhMonthRates lMonthRates;
                ResponseStruct lPkgCatUploadResponse;
                SPMS2CRS.SdlProduct[] lCRSProds;

                if (!mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                {
                    // This runs before the loop, so it happens even when a later rate fails
                    // validation or upload.
                    SdlCache.PMS2WEB.RemoveChannelManagementRates2(mChannelID, mVenueID, mChannelPropertyID);

                    bool lCreateCRSProductExtra;
                    int ProdKey;
                    // Walks the slots in order and skips slots set to -1. For each chosen rate,
                    // the body either continues after a successful channel manager update or sets
                    // lResult to false and breaks, so the first failing slot stops the loop.
                    for (int j = 0; j < pRatesSetup.Count; j++)
                    {
                        int lRateNameID = Convert.ToInt32(pRatesSetup[j].PublictRateID);

                        if (lRateNameID != -1)
                        {
                            lRateName = SdhRateNames.GetRateName(lRateNameID);
                            lRateDesc = SdhRateNames.getRateDescription(lRateNameID);
                            // Package rates have their extra products checked and uploaded before
                            // the rate itself is sent.
                            lIsPackage = SdlCache.GetRateIsPackage(lRateNameID);

                            if (lIsPackage)
                            {
                                lMonthRates = new SdhMonthRates();
                                // Only the current month's rate values are read to find the
                                // package extras, so extras set up only in other months are not
                                // checked or uploaded here.
                                lMonthRates.Load(lRateNameID, DateTime.Now.Month, DateTime.Now.Year);
                                lPkgProds = new List<int>();

                                if (lMonthRates.mRateVals != null)
                                {
                                    foreach (SdhMonthRates.kRateVals lVals in lMonthRates.mRateVals)
                                    {
                                        // Rows with a product ID of 0 or more are collected as the
                                        // package's extras.
                                        if (lVals.mProductID >= 0)
                                        {
                                            // An extra priced with the Single rate type aborts the
                                            // whole upload with a message naming the product. The
                                            // removal done before the loop has already run by
                                            // then.
                                            if (lVals.mRateType == (int)RateType.Single)
                                            {
                                                lResponse = new ResponseStruct()
                                                {
                                                    Result = false,
                                                    MessageText = "Package rate selected has an invalid rate for the Extra product, " + SdhProducts.GetProductDescription(lVals.mProductID)
                                                              + ".\nRates for the extras must be a Per Person or Sliding rate"
                                                };
                                                return lResponse;
                                            }

                                            lPkgProds.Add(lVals.mProductID);
                                        }
                                    }

                                    // At most four extras per package are allowed on this path.
                                    // Example: five product rows give a Count of 5, and the upload
                                    // stops with the "Maximum 4" message. GetPackageProducts, used
                                    // on the own-website path, allows ten.
                                    if (lPkgProds.Count > 4)
                                    {
                                        lResponse = new ResponseStruct()
                                        {
                                            Result = false,
                                            MessageText = "Maximum 4 extra products per package permitted.\nPlease correct."
                                        };

                                        return lResponse;
                                    }

                                    if (lPkgProds.Count > 0)
                                    {
                                        //Create Sdl Product Category(s)
                                        lPkgCatUploadResponse = createCRSPackageCategories(ref lCRSExtrasTypeID, ref lCRSExtrasTaxedTypeID, mChannelID);
                                        // A category failure is returned unchanged, with its own
                                        // message.
                                        if (!lPkgCatUploadResponse.Result) return lPkgCatUploadResponse;
                                        // The venue's remote products are downloaded once per
                                        // package rate so existing extras can be matched below.
                                        // The result is null when the download reports failure,
                                        // and then no matching is done.
                                        lCRSProds = loadProductsFromWeb();

                                        foreach (int lDataID in lPkgProds)
                                        {
                                            // Each collected ID is looked up locally. Missing
                                            // products, inactive ones, accommodation products and
                                            // those whose ID differs from the requested one are
                                            // skipped without error.
                                            SdhProduct lPMSProd = SdhProducts.GetProduct(lDataID);

                                            if (lPMSProd != null && SdlCache.IsNonAccommodation(lPMSProd.ProductID) && lPMSProd.IsActive && lPMSProd.ProductID == lDataID)
                                            {
                                                List<int> lTaxIDs = SdhTaxes.GetTaxIDs(lPMSProd.ProductTypeID);
                                                // A product type with any tax IDs goes to the taxed
                                                // category. The same flag is passed as pTaxed when
                                                // the product is uploaded.
                                                lResidualVariables = lTaxIDs != null && lTaxIDs.Count > 0;
                                                lCRSProductTypeID = lResidualVariables ? lCRSExtrasTaxedTypeID : lCRSExtrasTypeID;
                                                // By default the product is uploaded with ProdKey
                                                // -1, unless a matching remote product found below
                                                // changes that.
                                                lCreateCRSProductExtra = true;
                                                ProdKey = -1;

                                                if (lCRSProds != null)
                                                {
                                                    // Matching runs only over remote products in the
                                                    // chosen category and stops at the first hit. A
                                                    // product linked to the same local ID is re-sent
                                                    // under its remote ID only if its code or
                                                    // description differs, and is left alone otherwise.
                                                    // A product with the same code and description but
                                                    // another local ID is re-sent under its remote ID,
                                                    // now carrying this product's local ID. With no hit,
                                                    // ProdKey stays -1.
                                                    foreach (SPMS2CRS.SdlProduct lCRSProd in lCRSProds)
                                                    {
                                                        if (lCRSProd.ProductTypeID == lCRSProductTypeID)
                                                        {
                                                            if (lPMSProd.ProductID == lCRSProd.PMSProductID)
                                                            {
                                                                if (lCRSProd.Code != lPMSProd.Name || lCRSProd.Description != lPMSProd.Description)
                                                                {
                                                                    ProdKey = lCRSProd.ProductID;
                                                                }
                                                                else
                                                                {
                                                                    lCreateCRSProductExtra = false;
                                                                }

                                                                break;
                                                            }
                                                            else if (lCRSProd.Code == lPMSProd.Name && lCRSProd.Description == lPMSProd.Description)
                                                            {
                                                                if (lPMSProd.ProductID != lCRSProd.PMSProductID)
                                                                {
                                                                    ProdKey = lCRSProd.ProductID;
                                                                }
                                                                else
                                                                {
                                                                    lCreateCRSProductExtra = false;
                                                                }

                                                                break;
                                                            }
                                                        }
                                                    }
                                                }

                                                // The upload runs only while lCreateCRSProductExtra
                                                // is still true. A failed upload ends the whole
                                                // method with a message naming the channel and the
                                                // product.
                                                if (lCreateCRSProductExtra && !uploadProductToCRSPackageCatrgory(lPMSProd, mChannelID, lCRSProductTypeID, lResidualVariables, ProdKey))
                                                {
                                                    lResponse = new ResponseStruct()
                                                    {
                                                        Result = false,
                                                        MessageText = "Could not upload " + mVenueChannelInfo.mChannel.Name + " Package Product, "
                                                                + lPMSProd.Name + " - " + lPMSProd.ProductID + ", please try again !"
                                                    };

                                                    return lResponse;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Each distinct rate ID goes through UploadRate only once. A repeated
                            // slot counts as uploaded and still gets its own channel manager
                            // record below.
                            lUploaded = false;
                            if (!lUploadedRateNameIDs.Contains(lRateNameID))
                            {
                                lUploadedRateNameIDs.Add(lRateNameID);
                                lUploaded = UploadRate(lRateNameID);
                            }
                            else
                            {
                                lUploaded = true;
                            }

                            // Once the rate is uploaded, a ChannelManagerRateInfo ties it to this
                            // channel and property. The currency symbol comes from the venue
                            // channel's currency number, and the inclusive flag comes from
                            // SdhRateNames.
                            if (lUploaded)
                            {
                                //upload channel content
                                SPMS2CRS.SdlVenueChannel.ChannelManagerRateInfo lInfo = new SPMS2CRS.SdlVenueChannel.ChannelManagerRateInfo()
                                {
                                    ChannelID = mChannelID,
                                    ChannelPropertyID = mChannelPropertyID,
                                    CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(mVenueChannelInfo.mVenueChannel.CurrencyNumber),
                                    CurrencyNumber = mVenueChannelInfo.mVenueChannel.CurrencyNumber,
                                    IsPackage = lIsPackage,
                                    IsPackageInclusive = SdhRateNames.IsPackageInclusive(lRateNameID),
                                    RateDesc = lRateDesc,
                                    RateName = lRateName,
                                    RateNameID = lRateNameID,
                                    VenueID = mVenueID
                                };

                                // The record is serialized with BinaryFormatter and sent as a byte
                                // array.
                                byte[] lData2;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    BinaryFormatter bf = new BinaryFormatter();
                                    bf.Serialize(ms, lInfo);
                                    lData2 = ms.ToArray();
                                }

                                // continue skips the break, so only a failed update or a failed
                                // rate upload reaches it, with lResult set to false.
                                if (SdlCache.PMS2WEB.UpdateChannelManagerRateInfo2(lData2))
                                    continue;
                                else
                                    lResult = false;
                            }
                            else
                            {
                                lResult = false;
                            }
                            // Reached only after a failure, so the first failed slot keeps the
                            // remaining slots from being sent.
                            break;
                        }
                    }

                    // Rate codes are removed only when every chosen slot was sent successfully.
                    // After a failure they are left in place.
                    if (lResult)
                    {
                        //delete all rate codes
                        SdlCache.PMS2WEB.RemoveChannelManagementRateCodes(mChannelID, mVenueID);
                    }
                }
                else
                {
                    // lResult still holds its initial true on this branch.
                    if (lResult)
                    {
                        //rates should be 4 records
                        if (pRatesSetup.Count > 0)
                        {
                            // This path reads pRatesSetup[0] to [3], so it needs at least four
                            // entries, ordered as GetVenueChannelRates returns them. With one to
                            // three entries the indexing throws, and the catch rethrows the
                            // exception wrapped. The ChannelID initializer also overwrites
                            // mChannelID with the channel record's ID.
                            SPMS2CRS.SdlVenueChannel lInfo = new SPMS2CRS.SdlVenueChannel()
                            {
                                CurrencyNumber = mVenueChannelInfo.mVenueChannel.CurrencyNumber,
                                CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(mVenueChannelInfo.mVenueChannel.CurrencyNumber),
                                ChannelID = mChannelID = Convert.ToInt32(mVenueChannelInfo.mChannel.ChannelID)
                            };

                            // Each slot's ID and its GetRateName result go into the numbered
                            // fields. A -1 slot is stored as -1.
                            lInfo.RateNameID = Convert.ToInt32(pRatesSetup[0].PublictRateID);
                            lInfo.RateName = SdhRateNames.GetRateName(lInfo.RateNameID);

                            lInfo.RateNameID2 = Convert.ToInt32(pRatesSetup[1].PublictRateID);
                            lInfo.RateName2 = SdhRateNames.GetRateName(lInfo.RateNameID2);

                            lInfo.RateNameID3 = Convert.ToInt32(pRatesSetup[2].PublictRateID);
                            lInfo.RateName3 = SdhRateNames.GetRateName(lInfo.RateNameID3);

                            lInfo.RateNameID4 = Convert.ToInt32(pRatesSetup[3].PublictRateID);
                            lInfo.RateName4 = SdhRateNames.GetRateName(lInfo.RateNameID4);

                            int lRateNameID = -1;

                            // Validation pass over every slot before any rate name is uploaded.
                            // Each package slot needs included price text, and its extras must
                            // pass GetPackageProducts before UploadPackageProducts sends them. The
                            // first failure returns its message.
                            for (int i = 0; i < pRatesSetup.Count; i++)
                            {
                                lRateNameID = pRatesSetup[i].PublictRateID;
                                lIsPackage = SdlCache.GetRateIsPackage(lRateNameID);
                                if (lIsPackage)
                                {
                                    // Included price text is required for package rates on
                                    // own-website channels. Empty or null text stops the upload
                                    // with a message naming the rate.
                                    if (string.IsNullOrEmpty(pRatesSetup[i].IncludedPriceText))
                                    {
                                        string lMessage = SdhRateNames.GetRateName(lRateNameID);
                                        lResponse = new ResponseStruct()
                                        {
                                            Result = false,
                                            MessageText = "Please Include a Description for 'Included in public rate' when a Package Rate is Selected, " + lMessage + " !"
                                        };

                                        return lResponse;
                                    }
                                    else
                                    {
                                        string lMessage = string.Empty;
                                        // A null list or a non-empty message means the package
                                        // failed validation, either through a Single-priced extra
                                        // or through more than ten extras, and that message is
                                        // returned to the user.
                                        List<int> lProducts = GetPackageProducts(lRateNameID, out lMessage);

                                        if (lProducts == null || !string.IsNullOrEmpty(lMessage))
                                        {
                                            lResponse = new ResponseStruct()
                                            {
                                                Result = false,
                                                MessageText = lMessage
                                            };

                                            return lResponse;
                                        }

                                        // Only packages with extras upload products. mChannelID
                                        // and lInfo.ChannelID are equal at this point, so
                                        // categories and products go to the same channel.
                                        if (lProducts.Count > 0)
                                        {
                                            ResponseStruct lResp = UploadPackageProducts(lProducts, mChannelID, lInfo.ChannelID);
                                            if (!lResp.Result)
                                            {
                                                lResponse = new ResponseStruct()
                                                {
                                                    Result = false,
                                                    MessageText = lResp.MessageText
                                                };

                                                return lResponse;
                                            }
                                        }
                                    }
                                }
                            }

                            // Null or empty included texts are stored as empty strings in all four
                            // fields.
                            if (!string.IsNullOrEmpty(pRatesSetup[0].IncludedPriceText))
                                lInfo.IncludedPriceText = pRatesSetup[0].IncludedPriceText;
                            else
                                lInfo.IncludedPriceText = "";

                            if (!string.IsNullOrEmpty(pRatesSetup[1].IncludedPriceText))
                                lInfo.IncludedPriceText2 = pRatesSetup[1].IncludedPriceText;
                            else
                                lInfo.IncludedPriceText2 = "";
                            if (!string.IsNullOrEmpty(pRatesSetup[2].IncludedPriceText))
                                lInfo.IncludedPriceText3 = pRatesSetup[2].IncludedPriceText;
                            else
                                lInfo.IncludedPriceText3 = "";
                            if (!string.IsNullOrEmpty(pRatesSetup[3].IncludedPriceText))
                                lInfo.IncludedPriceText4 = pRatesSetup[3].IncludedPriceText;
                            else
                                lInfo.IncludedPriceText4 = "";

                            // Upload Ratenames
                            lResult = false;
                            // lResult starts false. Every slot that needs no upload sets it to
                            // true, and it stays true after each successful upload; the first
                            // failed UploadRate breaks with false. Example: IDs 5, 5, -1, 7 upload
                            // 5, skip the repeat and the empty slot, then upload 7.
                            for (int i = 0; i < pRatesSetup.Count; i++)
                            {
                                lRateNameID = Convert.ToInt32(pRatesSetup[i].PublictRateID);
                                // Only positive IDs not yet sent in this call are uploaded.
                                if (lRateNameID > 0 && !lUploadedRateNameIDs.Contains(lRateNameID))
                                {
                                    lUploadedRateNameIDs.Add(lRateNameID);
                                    lResult = UploadRate(lRateNameID);
                                    if (lResult)
                                        continue;

                                    break;
                                }

                                lResult = true;
                            }


                            if (lResult)
                            {
                                // The descriptions and package flags of the four slots are sent
                                // alongside the serialized record, in slot order 1 to 4.
                                string lRate1Name = SdhRateNames.getRateDescription(lInfo.RateNameID);
                                string lRate2Name = SdhRateNames.getRateDescription(lInfo.RateNameID2);
                                string lRate3Name = SdhRateNames.getRateDescription(lInfo.RateNameID3);
                                string lRate4Name = SdhRateNames.getRateDescription(lInfo.RateNameID4);

                                bool lPkgRate = SdlCache.GetRateIsPackage(lInfo.RateNameID);
                                bool lPkgRate2 = SdlCache.GetRateIsPackage(lInfo.RateNameID2);
                                bool lPkgRate3 = SdlCache.GetRateIsPackage(lInfo.RateNameID3); 
                                bool lPkgRate4 = SdlCache.GetRateIsPackage(lInfo.RateNameID4);

                                byte[] lData2;
                                using (MemoryStream lStream = new MemoryStream())
                                {
                                    BinaryFormatter lBf = new BinaryFormatter();
                                    lBf.Serialize(lStream, lInfo);
                                    lData2 = lStream.ToArray();
                                }

                                // A false return from the own-website update marks the whole
                                // upload as failed, which brings in the generic message.
                                if (!SdlCache.PMS2WEB.UpdateChannelVenueRateInfoOwnWebsite(lData2, mChannelID, mVenueID,
                                        lRate1Name, lRate2Name, lRate3Name, lRate4Name,
                                        lPkgRate, lPkgRate2, lPkgRate3, lPkgRate4))
                                {
                                    lResult = false;
                                }
                            }
                            else
                            {
                                lResult = false;
                            }
                        }
                    }
                }

                // Activity is logged only on success, recorded against pActiveUserID.
                if (lResult)
                {
                    SdlActivityLog.AddActivity("User successfully uploaded channel rates.",
                            ActivityCategory.ContentAndReports, -1, pActiveUserID);
                }
                else
                {
                    // A specific message set earlier is kept. The generic one is used only when
                    // the response still reports success.
                    if (lResponse.Result)
                        lResponse = new ResponseStruct()
                        {
                            Result = false,
                            MessageText = "Could not upload channel rates, please try again !"
                        };

                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not upload channel rates", ex);
            }

            return lResponse;
        }

        /// <summary>
        /// Uploads one rate's month values from the current month on, one SdhRate payload per
        /// month, and returns whether every sent month succeeded. IDs of zero or less return false
        /// at once. Which price groups are copied depends on mChannelID and pOwnWebsiteChannel.
        /// Unlike UploadRate, it does not upload the rate name first. On success an activity entry
        /// names the rate and the channel.
        /// </summary>
        public bool UploadRateInfo(int pRateNameID, bool pOwnWebsiteChannel, int pActiveUserID)
        {
            if (pRateNameID <= 0) return false;
            // lResult stays true when no month qualifies, so a rate with no current or future
            // months counts as uploaded.
            bool lResult = true;

            try
            {
                int lCounter = 0;
                SPMS2CRS.SdhRate lRate;
                List<SdhMonthRates> lMonthRates = new List<SdhMonthRates>();

                // Lists the months that have saved rates; only the current month or later ones are
                // loaded. Example: if today is in month 3 of year Y, month 2 of Y is skipped,
                // while month 3 of Y and month 1 of Y+1 are kept.
                List<DateTime> lSavedDates = SdhMonthRates.GetAccomSavedDates(pRateNameID);

                for (int lDates = 0; lDates < lSavedDates.Count; lDates++)
                {
                    if (lSavedDates[lDates].Year > DateTime.Now.Year ||
                        (lSavedDates[lDates].Year == DateTime.Now.Year && lSavedDates[lDates].Month >= DateTime.Now.Month))
                    {
                        lMonthRates.Add(new SdhMonthRates(lSavedDates[lDates].Month, lSavedDates[lDates].Year, pRateNameID));
                    }
                }

                if (lMonthRates != null)
                {
                    foreach (SdhMonthRates lRates in lMonthRates)
                    {
                        if (lRates.mRateVals != null)
                        {
                            // The current-or-later test is repeated on the first loaded row, so a
                            // month whose rows report an earlier month is not sent.
                            if (lRates.mRateVals[0].mYear >= DateTime.Now.Year &&
                                (lRates.mRateVals[0].mYear > DateTime.Now.Year || (lRates.mRateVals[0].mYear == DateTime.Now.Year && lRates.mRateVals[0].mMonth >= DateTime.Now.Month)))
                            {
                                lRate = new SPMS2CRS.SdhRate();
                                List<SPMS2CRS.SdhRate.RateValues> lRateVals = new List<SPMS2CRS.SdhRate.RateValues>();

                                for (int i = 0; i < lRates.mRateVals.Count; i++)
                                {
                                    // Only package rows and rows with a product ID of zero or less
                                    // are sent. Non-package rows with a positive product ID are
                                    // not sent.
                                    if (lRates.mRateVals[i].mIsPackage || lRates.mRateVals[i].mProductID <= 0)
                                    {
                                        bool lUploadSgl = false, lUploadPP = false, lUploadExtraAdults = false;

                                        // Price groups by channel kind. With no channel (ID zero
                                        // or less), every group is sent. Own-website sends the
                                        // single, sharing, adult and child group only for rows
                                        // with a product type, and always sends the per-unit and
                                        // per-person groups. Other channels always send the single
                                        // and per-person groups, and send the per-unit group only
                                        // for rows with a product type.
                                        if (mChannelID <= 0)
                                        {
                                            lUploadSgl = lUploadPP = lUploadExtraAdults = true;
                                        }
                                        else if (pOwnWebsiteChannel)
                                        {
                                            lUploadSgl = lRates.mRateVals[i].mProductTypeID > 0;
                                            lUploadPP = lUploadExtraAdults = true;
                                        }
                                        else
                                        {
                                            lUploadPP = lRates.mRateVals[i].mProductTypeID > 0;
                                            lUploadSgl = lUploadExtraAdults = true;
                                        }

                                        SPMS2CRS.SdhRate.RateValues lRateVal = new SPMS2CRS.SdhRate.RateValues();

                                        // Header fields are copied one to one. In the remote
                                        // record, mAdult1, mAdult2 and mAdult3 become mSingle,
                                        // mSharing and mExtraAdult.
                                        lRateVal.mMonthRateID = lRates.mRateVals[i].mMonthRateID;
                                        lRateVal.mProductID = lRates.mRateVals[i].mProductID;
                                        lRateVal.mProductTypeID = lRates.mRateVals[i].mProductTypeID;
                                        lRateVal.mVenueID = lRates.mRateVals[i].mVenueID;
                                        lRateVal.mMonth = lRates.mRateVals[i].mMonth;
                                        lRateVal.mYear = lRates.mRateVals[i].mYear;
                                        lRateVal.mRateType = lRates.mRateVals[i].mRateType;
                                        lRateVal.mRateNameID = lRates.mRateVals[i].mRateNameID;
                                        lRateVal.mIsActive = lRates.mRateVals[i].mIsActive;
                                        lRateVal.mIsPackage = lRates.mRateVals[i].mIsPackage;

                                        // Every array is sized from its source list's count even
                                        // when its group is not copied. Groups that are not sent
                                        // therefore go out as arrays of zeros rather than null.
                                        lRateVal.mSingle = new decimal[lRates.mRateVals[i].mAdult1.Count];
                                        lRateVal.mSharing = new decimal[lRates.mRateVals[i].mAdult2.Count];
                                        lRateVal.mExtraAdult = new decimal[lRates.mRateVals[i].mAdult3.Count];
                                        lRateVal.mAdult4 = new decimal[lRates.mRateVals[i].mAdult4.Count];
                                        lRateVal.mAdult5 = new decimal[lRates.mRateVals[i].mAdult5.Count];
                                        lRateVal.mAdult6 = new decimal[lRates.mRateVals[i].mAdult6.Count];
                                        lRateVal.mAdult7 = new decimal[lRates.mRateVals[i].mAdult7.Count];
                                        lRateVal.mAdult8 = new decimal[lRates.mRateVals[i].mAdult8.Count];
                                        lRateVal.mAdult9p = new decimal[lRates.mRateVals[i].mAdult9p.Count];
                                        lRateVal.mChild1 = new decimal[lRates.mRateVals[i].mChild1.Count];
                                        lRateVal.mChild2 = new decimal[lRates.mRateVals[i].mChild2.Count];
                                        lRateVal.mChild3 = new decimal[lRates.mRateVals[i].mChild3.Count];
                                        lRateVal.mUnit = new decimal[lRates.mRateVals[i].mUnit.Count];

                                        lRateVal.mAdultpp = new decimal[lRates.mRateVals[i].mAdultpp.Count];
                                        lRateVal.mChild1pp = new decimal[lRates.mRateVals[i].mChild1pp.Count];
                                        lRateVal.mChild2pp = new decimal[lRates.mRateVals[i].mChild2pp.Count];
                                        lRateVal.mChild3pp = new decimal[lRates.mRateVals[i].mChild3pp.Count];

                                        lRateVal.mQuantity = new int[lRates.mRateVals[i].mQuantity.Count];


                                        if (lUploadSgl)
                                        {
                                            // Each day array copies exactly DAYS_IN_LARGEST_MONTH
                                            // entries whatever the month's length, so every source
                                            // list and array must hold at least that many values.
                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mSingle[lCounter] = lRates.mRateVals[i].mAdult1[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mSharing[lCounter] = lRates.mRateVals[i].mAdult2[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mExtraAdult[lCounter] = lRates.mRateVals[i].mAdult3[lCounter];
                                            }


                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult4[lCounter] = lRates.mRateVals[i].mAdult4[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult5[lCounter] = lRates.mRateVals[i].mAdult5[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult6[lCounter] = lRates.mRateVals[i].mAdult6[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult7[lCounter] = lRates.mRateVals[i].mAdult7[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult8[lCounter] = lRates.mRateVals[i].mAdult8[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult9p[lCounter] = lRates.mRateVals[i].mAdult9p[lCounter];
                                            }


                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild1[lCounter] = lRates.mRateVals[i].mChild1[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild2[lCounter] = lRates.mRateVals[i].mChild2[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild3[lCounter] = lRates.mRateVals[i].mChild3[lCounter];
                                            }

                                        }

                                        if (lUploadPP)
                                        {
                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mUnit[lCounter] = lRates.mRateVals[i].mUnit[lCounter];
                                            }
                                        }

                                        if (lUploadExtraAdults)
                                        {
                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdultpp[lCounter] = lRates.mRateVals[i].mAdultpp[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild1pp[lCounter] = lRates.mRateVals[i].mChild1pp[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild2pp[lCounter] = lRates.mRateVals[i].mChild2pp[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild3pp[lCounter] = lRates.mRateVals[i].mChild3pp[lCounter];
                                            }
                                        }

                                        // Quantities are copied for every channel kind.
                                        for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                        {
                                            lRateVal.mQuantity[lCounter] = lRates.mRateVals[i].mQuantity[lCounter];
                                        }

                                        lRateVals.Add(lRateVal);
                                    }
                                }

                                // One SdhRate per month carries all of that month's selected rows.
                                lRate.mRateVals = lRateVals.ToArray();

                                byte[] lData2;
                                using (MemoryStream lStream = new MemoryStream())
                                {
                                    BinaryFormatter lBf = new BinaryFormatter();
                                    lBf.Serialize(lStream, lRate);
                                    lData2 = lStream.ToArray();
                                }

                                // The first failed month stops the loop with false, and later
                                // months are not sent.
                                if (!SdlCache.PMS2WEB.UploadRateInfo(lData2))
                                {
                                    lResult = false;
                                    break;
                                }
                                else
                                {
                                    lResult = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lResult = false;
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not upload channel rates", ex);
            }


            string lRateName = SdhRateNames.GetRateName(pRateNameID);
            string lChannel = string.Empty;
            // The channel label is the ChannelID enum name for mChannelID. An ID with no enum
            // member prints as its number, and an ID of zero or below leaves the label empty.
            if (mChannelID > 0) lChannel = ((ChannelID)mChannelID).ToString();

            if (lResult)
                SdlActivityLog.AddActivity("User successfully uploaded channel rates - " + lRateName + " to : " + lChannel,
                    ActivityCategory.ContentAndReports, -1, pActiveUserID);

            return lResult;
        }

        /// <summary>
        /// One submission of rate rules for a product type, held in seven fixed rule slots. Each
        /// slot is used only when its Active flag is set. UploadRateRules reads the slots in the
        /// order CloseRoom, MinLengthOfStay, MaxLengthOfStay, ClosedOnArrival, ClosedOnDeparture,
        /// MinAdvance, MaxAdvance.
        /// </summary>
        public class RateRules
        {
            /// <summary>
            /// When this is negative, UploadRateRules replaces each rule with copies for the
            /// product types of policy setups that use the same public rate.
            /// </summary>
            public int ProductTypeID;
            public RateRuleValues CloseRoom;
            public RateRuleValues MinLengthOfStay;
            public RateRuleValues MaxLengthOfStay;
            public RateRuleValues ClosedOnArrival;
            public RateRuleValues ClosedOnDeparture;
            public RateRuleValues MinAdvance;
            public RateRuleValues MaxAdvance;
        }

        /// <summary>
        /// Settings for one rule: its type number, value, date range, advance unit, rate IDs and
        /// weekday selection.
        /// </summary>
        public class RateRuleValues
        {
            /// <summary>
            /// ToRateRule casts this to SdlDB.RateRuleType.
            /// </summary>
            public int RuleType;
            public bool Active;
            public int Value;
            public DateTime FromDate;
            public DateTime ToDate;
            /// <summary>
            /// Becomes the rule's OffsetType. GetUploadedRateRules shows "H", "D", "M" and "Y" as
            /// Hours, Days, Months and Years.
            /// </summary>
            public string Advance;
            public int PublicRateID;
            public int CompanyRateID;
            /// <summary>
            /// With no day set, the rule covers its whole date range as one RateRule. Otherwise
            /// UploadRateRules splits the range into runs of the selected days.
            /// </summary>
            public RateRuleWeekDays WeekDays;

            /// <summary>
            /// Dates come from the parameters, not from FromDate and ToDate, so a caller can emit
            /// one rule per weekday run. Guid is left for the caller to set.
            /// </summary>
            public RateRule ToRateRule(int pVenueID, int pChannelID, int pProductTypeID, DateTime pFromDate, DateTime pToDate)
            {
                return new RateRule()
                {
                    VenueID = pVenueID,
                    ChannelID = pChannelID,
                    ProductTypeID = pProductTypeID,
                    PublicRateID = PublicRateID,
                    CompanyRateID = CompanyRateID,
                    FromDate = pFromDate,
                    ToDate = pToDate,
                    Type = (SPMS2CRS.SdlDB.RateRuleType)RuleType,
                    OffsetType = Advance,
                    Value = Value,
                    IsActive = Active
                };
            }
        }

        /// <summary>
        /// Weekday flags for one rule. Only the flags for consecutive days decide where a run of
        /// days ends.
        /// </summary>
        public class RateRuleWeekDays
        {
            public bool Monday;
            public bool Tuesday;
            public bool Wednesday;
            public bool Thursday;
            public bool Friday;
            public bool Saturday;
            public bool Sunday;
        }

        /// <summary>
        /// Display form of one stored rule group returned by GetUploadedRateRules: text for the
        /// type and value, the overall date span and the weekdays covered. An empty WeekDays list
        /// means no day restriction is shown; this covers one-rule groups and groups that span all
        /// seven days.
        /// </summary>
        public class UploadedRateRule
        {
            public int RateRuleID;
            public int RuleType;
            public string RuleText;
            public string Value;
            public DateTime FromDate;
            public DateTime ToDate;
            public DateTime DateCreated;

            public int PublicRateID;
            public int CompanyRateID;

            public bool IsActive;
            public Guid Guid;

            public List<string> WeekDays;
        }

        /// <summary>
        /// Turns a RateRules submission into RateRule records and sends them in one upload. An
        /// active slot without weekdays gives one rule for its whole range. With weekdays, the
        /// range is walked day by day and each run of consecutive selected days becomes its own
        /// rule. All runs from one slot share a new Guid, so they can be shown as one rule again.
        /// Returns the upload result, true when nothing needs sending, and false when the policy
        /// setups cannot be fetched.
        /// </summary>
        public static bool UploadRateRules(RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            List<RateRule> lRules = new List<RateRule>();
            try
            {
                List<RateRuleValues> lRuleVals = new List<RateRuleValues>(
                    new List<RateRuleValues>() { pData.CloseRoom, pData.MinLengthOfStay, pData.MaxLengthOfStay,
                        pData.ClosedOnArrival, pData.ClosedOnDeparture, pData.MinAdvance, pData.MaxAdvance });

                // new Guid() is Guid.Empty; each active slot replaces it with a fresh Guid.
                Guid lGuid = new Guid();

                foreach (RateRuleValues lVal in lRuleVals)
                {
                    if (lVal.Active)
                    {
                        // One Guid per active slot, shared by every run cut from it;
                        // GetUploadedRateRules groups rules by it.
                        lGuid = Guid.NewGuid();
                        if (lVal.WeekDays.Monday || lVal.WeekDays.Tuesday || lVal.WeekDays.Wednesday || lVal.WeekDays.Thursday ||
                            lVal.WeekDays.Friday || lVal.WeekDays.Saturday || lVal.WeekDays.Sunday)
                        {
                            // lStartDate holds the start of the run in progress;
                            // SqlDateTime.MinValue means no run is open.
                            DateTime lFrom = lVal.FromDate, lStartDate = SqlDateTime.MinValue.Value;
                            // Each selected day either opens a run or extends the open one. A run
                            // is closed on a selected day whose next weekday is not selected.
                            // Example: with Monday to Wednesday selected over two full weeks
                            // starting on a Monday, two rules result, Monday to Wednesday of each
                            // week. With all seven days selected, no run closes inside the loop,
                            // and the block after it emits one rule for the whole range.
                            for (; lFrom.Date <= lVal.ToDate.Date; lFrom = lFrom.AddDays(1))
                            {
                                DayOfWeek lDayOfWeek = lFrom.Date.DayOfWeek;
                                
                                // The current day's name is compared as a string, so only the
                                // branch for that day can match. That branch checks the next day's
                                // flag to decide whether the run ends today.
                                if (lDayOfWeek.ToString() == "Monday" && lVal.WeekDays.Monday)
                                {
                                    if (lStartDate == SqlDateTime.MinValue.Value) lStartDate = lFrom;
                                    if (!lVal.WeekDays.Tuesday)
                                    {
                                        RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lStartDate, lFrom);
                                        lRule.Guid = lGuid;
                                        lRules.Add(lRule);
                                        lStartDate = SqlDateTime.MinValue.Value;
                                    }
                                }
                                if (lDayOfWeek.ToString() == "Tuesday" && lVal.WeekDays.Tuesday)
                                {
                                    if (lStartDate == SqlDateTime.MinValue.Value) lStartDate = lFrom;
                                    if (!lVal.WeekDays.Wednesday)
                                    {
                                        RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lStartDate, lFrom);
                                        lRule.Guid = lGuid;
                                        lRules.Add(lRule);
                                        lStartDate = SqlDateTime.MinValue.Value;
                                    }
                                }
                                if (lDayOfWeek.ToString() == "Wednesday" && lVal.WeekDays.Wednesday)
                                {
                                    if (lStartDate == SqlDateTime.MinValue.Value) lStartDate = lFrom;
                                    if (!lVal.WeekDays.Thursday)
                                    {
                                        RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lStartDate, lFrom);
                                        lRule.Guid = lGuid;
                                        lRules.Add(lRule);
                                        lStartDate = SqlDateTime.MinValue.Value;
                                    }
                                }
                                if (lDayOfWeek.ToString() == "Thursday" && lVal.WeekDays.Thursday)
                                {
                                    if (lStartDate == SqlDateTime.MinValue.Value) lStartDate = lFrom;
                                    if (!lVal.WeekDays.Friday)
                                    {
                                        RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lStartDate, lFrom);
                                        lRule.Guid = lGuid;
                                        lRules.Add(lRule);
                                        lStartDate = SqlDateTime.MinValue.Value;
                                    }
                                }
                                if (lDayOfWeek.ToString() == "Friday" && lVal.WeekDays.Friday)
                                {
                                    if (lStartDate == SqlDateTime.MinValue.Value) lStartDate = lFrom;
                                    if (!lVal.WeekDays.Saturday)
                                    {
                                        RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lStartDate, lFrom);
                                        lRule.Guid = lGuid;
                                        lRules.Add(lRule);
                                        lStartDate = SqlDateTime.MinValue.Value;
                                    }
                                }
                                if (lDayOfWeek.ToString() == "Saturday" && lVal.WeekDays.Saturday)
                                {
                                    if (lStartDate == SqlDateTime.MinValue.Value) lStartDate = lFrom;
                                    if (!lVal.WeekDays.Sunday)
                                    {
                                        RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lStartDate, lFrom);
                                        lRule.Guid = lGuid;
                                        lRules.Add(lRule);
                                        lStartDate = SqlDateTime.MinValue.Value;
                                    }
                                }
                                if (lDayOfWeek.ToString() == "Sunday" && lVal.WeekDays.Sunday)
                                {
                                    if (lStartDate == SqlDateTime.MinValue.Value) lStartDate = lFrom;
                                    // Sunday closes its run only when Monday is not selected, so a
                                    // Saturday, Sunday and Monday selection keeps one run across
                                    // the week boundary.
                                    if (!lVal.WeekDays.Monday)
                                    {
                                        RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lStartDate, lFrom);
                                        lRule.Guid = lGuid;
                                        lRules.Add(lRule);
                                        lStartDate = SqlDateTime.MinValue.Value;
                                    }
                                }
                            }
                            // A run still open when the range ends is closed at lVal.ToDate.
                            // Example: a range of just Monday and Tuesday with Monday to Wednesday
                            // selected never closes inside the loop, so this gives one rule from
                            // Monday to Tuesday.
                            if (lStartDate > SqlDateTime.MinValue.Value)
                            {
                                lFrom = lVal.ToDate;
                                RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lStartDate, lFrom);
                                lRule.Guid = lGuid;
                                lRules.Add(lRule);
                            }
                        }
                        else
                        {
                            // Whole-range rule; this rule is not given a Guid here.
                            RateRule lRule = lVal.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, lVal.FromDate, lVal.ToDate);
                            lRules.Add(lRule);
                        }
                    }
                }

                // Policy setups are fetched at most once, on the first rule that needs them, and
                // reused for the rest.
                List<SPMS2CRS.SdlRoomType.PolicySetup> lPolicy = null;
                for (int i = 0; i < lRules.Count; i++)
                {
                    RateRule lRule = lRules[i];
                    // A negative product type is resolved through the channel's policy setups. The
                    // rule is replaced by one copy per setup whose RateNameID equals its public
                    // rate, each copy with that setup's ProductTypeID. Copies are appended and the
                    // original removed, and i-- keeps the index on the element that moved into its
                    // place. Example: rules A(-1) and B(5), with two setups for A's rate, become
                    // B, A1, A2.
                    if (lRule.ProductTypeID < 0)
                    {
                        //Get PROdTypeID
                        byte[] lData;
                        // GetChannelRoomRates is called only while lPolicy is still null. If it
                        // fails, lPolicy stays null and the method returns false without uploading
                        // any rule.
                        if (lPolicy == null && SdlCache.PMS2WEB.GetChannelRoomRates(pVenueID, pChannelID, pChannelPropertyID, out lData))
                        {
                            using (MemoryStream ms = new MemoryStream(lData))
                            {
                                // The CRSSerializationBinder set as Binder decides how type names
                                // in the stream are mapped to local types.
                                BinaryFormatter formatter = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                                lPolicy = (List<SPMS2CRS.SdlRoomType.PolicySetup>)formatter.Deserialize(ms);
                            }
                        }
                        if (lPolicy == null)
                            return false;
                        foreach (SPMS2CRS.SdlRoomType.PolicySetup lSetup in lPolicy)
                        {
                            if (lSetup.RateNameID == lRule.PublicRateID)
                            {
                                RateRule lNewRule = new RateRule()
                                {
                                    VenueID = lRule.VenueID,
                                    ChannelID = lRule.ChannelID,
                                    ProductTypeID = lSetup.ProductTypeID,
                                    PublicRateID = lRule.PublicRateID,
                                    CompanyRateID = lRule.CompanyRateID,
                                    Type = lRule.Type,
                                    OffsetType = lRule.OffsetType,
                                    Value = lRule.Value,
                                    FromDate = lRule.FromDate,
                                    ToDate = lRule.ToDate,
                                    IsActive = lRule.IsActive,
                                    Guid = lRule.Guid
                                };

                                lRules.Add(lNewRule);
                            }
                        }
                        lRules.RemoveAt(i);
                        i--;
                    }
                }

                // The whole list goes out in one UploadRateRules call. With no active slot nothing
                // is sent, and the method falls through to return true.
                if (lRules.Count > 0)
                {
                    byte[] lData;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Serialize(ms, lRules);
                        lData = ms.ToArray();
                    }

                    return SdlCache.PMS2WEB.UploadRateRules(lData);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not upload rate rules", ex);
            }

            return true;
        }

        /// <summary>
        /// Fetches the stored rules for a venue, channel and public rate, keeps those for
        /// pProductTypeID and rebuilds the groups made by UploadRateRules. Each group becomes one
        /// UploadedRateRule spanning its first rule's start to its last rule's end, with the
        /// weekdays the group covers. Returns an empty list when nothing is stored or the fetch
        /// reports failure. Exceptions are logged and rethrown wrapped.
        /// </summary>
        public static List<UploadedRateRule> GetUploadedRateRules(int pProductTypeID, int pPublicRateID, int pVenueID, int pChannelID)
        {
            List<UploadedRateRule> lRules = new List<UploadedRateRule>();
            try
            {
                RateRule.Rule[] lSdlRules = null;
                byte[] lData = null;
                if (SdlCache.PMS2WEB.GetVenueChannelRateRules(pVenueID, pChannelID, pPublicRateID, out lData))
                {
                    MemoryStream ms = new MemoryStream(lData);
                    BinaryFormatter binFormatter = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                    lSdlRules = (RateRule.Rule[])binFormatter.Deserialize(ms);
                    ms.Close();
                }

                if (lSdlRules != null && lSdlRules.Length > 0)
                {
                    // The final order is by DateCreated. Because LINQ's OrderBy is stable, rules
                    // with the same DateCreated keep the Guid order from the first sort, so rules
                    // of one group sit together when they share a creation time.
                    List<RateRule.Rule> lRts = lSdlRules.Where(R => R.ProductTypeID == pProductTypeID).ToList().OrderBy(R => R.Guid).OrderBy(R => R.DateCreated).ToList();
                    List<List<RateRule.Rule>> lRules2 = new List<List<RateRule.Rule>>();
                    List<RateRule.Rule> lGroupRules = new List<RateRule.Rule>();
                    // Guid.Empty here means no group is open.
                    Guid lPreviousGuid = new Guid();

                    foreach (RateRule.Rule lRul in lRts)
                    {
                        // A rule without a Guid closes any open group and becomes a one-rule group
                        // on its own. Example: Guids G1, G1, empty, G2 give the groups [G1, G1],
                        // [empty] and [G2].
                        if (lRul.Guid == Guid.Empty)
                        {
                            if (lPreviousGuid != Guid.Empty)
                            {
                                lRules2.Add(lGroupRules);
                                lGroupRules = new List<RateRule.Rule>();
                            }
                            lGroupRules.Add(lRul);
                            lRules2.Add(lGroupRules);
                            lGroupRules = new List<RateRule.Rule>();
                            lPreviousGuid = new Guid();
                        }
                        else
                        {
                            // A change of Guid closes the open group, while the same Guid joins
                            // it.
                            if (lPreviousGuid != lRul.Guid && lPreviousGuid != Guid.Empty)
                            {
                                lRules2.Add(lGroupRules);
                                lGroupRules = new List<RateRule.Rule>();
                            }
                            lGroupRules.Add(lRul);
                            lPreviousGuid = lRul.Guid;
                        }
                    }
                    // The last group is still open after the loop, so it is added here.
                    if (lGroupRules.Count > 0)
                    {
                        lRules2.Add(lGroupRules);
                    }

                    foreach (List<RateRule.Rule> lR in lRules2)
                    {

                        RateRule.Rule lRule = lR.First();
                        // The span runs from the first rule's FromDate to the last rule's ToDate,
                        // so gaps between runs do not show in it; the weekday list carries them.
                        DateTime lFromDate = lR.First().FromDate, lToDate = lR.Last().ToDate;

                        HashSet<string> lWeekDays = new HashSet<string>();
                        // Weekdays are collected from every day of every rule, but only for groups
                        // of two or more rules; one-rule groups keep an empty list. Example: two
                        // runs of Monday to Wednesday give Monday, Tuesday and Wednesday.
                        if (lR.Count > 1)
                        {
                            foreach (RateRule.Rule lRul in lR)
                            {
                                for (DateTime lFrom = lRul.FromDate; lFrom.Date <= lRul.ToDate.Date; lFrom = lFrom.AddDays(1))
                                {
                                    lWeekDays.Add(lFrom.DayOfWeek.ToString());
                                }
                            }
                        }

                        {
                            UploadedRateRule lRateRule = new UploadedRateRule();
                            lRateRule.RuleType = lRule.RuleType;
                            lRateRule.RateRuleID = lRule.RateRuleID;
                            // Unknown rule types get empty RuleText.
                            lRateRule.RuleText = getRuleType(lRule.RuleType);
                            {
                                string lValue = string.Empty;
                                // Closed-type rules show "Yes" for the value 1 and "No" for
                                // anything else. Rules with an offset show the value and its unit,
                                // so 3 with "D" gives "3 Days". All others show the bare number.
                                if (lRule.RuleType == (int)SPMS2CRS.SdlDB.RateRuleType.Closed || lRule.RuleType == (int)SPMS2CRS.SdlDB.RateRuleType.ClosedOnArrival ||
                                    lRule.RuleType == (int)SPMS2CRS.SdlDB.RateRuleType.ClosedOnDeparture)
                                {
                                    lValue = lRule.RuleValue == 1 ? "Yes" : "No";
                                }
                                else if (!string.IsNullOrEmpty(lRule.OffsetType))
                                {
                                    lValue = lRule.RuleValue + " " + getOffsetTypeString(lRule.OffsetType);
                                }
                                else
                                {
                                    lValue = lRule.RuleValue.ToString();
                                }
                                lRateRule.Value = lValue;

                                lRateRule.DateCreated = lRule.DateCreated;
                                lRateRule.PublicRateID = lRule.PublicRateID;
                                lRateRule.CompanyRateID = lRule.CompanyRateID;
                                lRateRule.IsActive = lRule.IsActive;
                                lRateRule.Guid = lRule.Guid;


                                lRateRule.FromDate = lFromDate;
                                lRateRule.ToDate = lToDate;
                                // Seven distinct days collapse to an empty list, the same as no
                                // restriction.
                                lRateRule.WeekDays = lWeekDays.Count == 7 ? new List<string>() : lWeekDays.ToList();

                                lRules.Add(lRateRule);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not upload rate rules", ex);
            }

            return lRules;
        }

        /// <summary>
        /// Fetches the stored rules for the venue, channel and public rate, keeps those whose
        /// RateRuleID is in pRateRuleIDs and passes them to deActivateRateRules. IDs that match
        /// nothing are ignored. The result of that call is not passed back: true is returned unless
        /// an exception is thrown.
        /// </summary>
        public static bool DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
        {
            try
            {
                RateRule.Rule[] lSdlRules = null;
                byte[] lData = null;
                if (SdlCache.PMS2WEB.GetVenueChannelRateRules(pVenueID, pChannelID, pPublicRateID, out lData))
                {
                    MemoryStream ms = new MemoryStream(lData);
                    BinaryFormatter binFormatter = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                    lSdlRules = (RateRule.Rule[])binFormatter.Deserialize(ms);
                    ms.Close();
                }

                // The ?. operator leaves lRules null when nothing was fetched, which skips the
                // call.
                List<RateRule.Rule> lRules = lSdlRules?.Where(R => pRateRuleIDs.Contains(R.RateRuleID)).ToList();
                if (lRules != null && lRules.Count > 0)
                {
                    deActivateRateRules(lRules, pChannelID);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not upload rate rules", ex);
            }

            return true;
        }

        /// <summary>
        /// For online channels, each rule with a value of 1 or more is paired with a replacement of
        /// value 0 and RateRuleID -1. Rules below 1 that are not Updated are dropped from the list.
        /// What remains is sent to DeleteRateRules. When that succeeds, or nothing was left to
        /// delete, the replacements are uploaded and that upload's result is returned; otherwise
        /// true is returned. The caller's list is changed in place.
        /// </summary>
        private static bool deActivateRateRules(List<RateRule.Rule> pRateRules, int pChannelID)
        {
            try
            {
                if (pRateRules != null && pRateRules.Count > 0)
                {
                    List<SPMS2CRS.RateRule> lDests2 = new List<SPMS2CRS.RateRule>();
                    if (SdlCache.IsOnlineChannel(pChannelID))
                    {
                        for (int i = 0; i < pRateRules.Count; i++)
                        {
                            // Example: rules with the values 2, 0 (not updated) and 0 (updated)
                            // leave the first and third for deletion, plus one replacement with
                            // value 0 for the first.
                            if (pRateRules[i].RuleValue >= 1)
                            {
                                RateRule.Rule lRule = pRateRules[i];
                                lDests2.Add(new RateRule()
                                {
                                    Value = 0,
                                    Updated = false,
                                    RateRuleID = -1,
                                    VenueID = lRule.VenueID,
                                    ChannelID = lRule.ChannelID,
                                    ProductTypeID = lRule.ProductTypeID,
                                    PublicRateID = lRule.PublicRateID,
                                    CompanyRateID = lRule.CompanyRateID,
                                    Type = (SPMS2CRS.SdlDB.RateRuleType)lRule.RuleType,
                                    OffsetType = lRule.OffsetType,
                                    FromDate = lRule.FromDate,
                                    ToDate = lRule.ToDate,
                                    IsActive = lRule.IsActive,
                                    Guid = lRule.Guid
                                });
                            }
                            else if (!pRateRules[i].Updated)
                            {
                                // Removing a rule shifts the later ones down, so i-- keeps the
                                // next rule from being skipped.
                                pRateRules.Remove(pRateRules[i]);
                                i--;
                            }
                        }
                    }
                    byte[] lData = null;
                    if (!SdlCache.ListIsNullOrEmpty<RateRule.Rule>(pRateRules))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            BinaryFormatter bf = new BinaryFormatter();
                            bf.Serialize(ms, pRateRules);
                            // MemoryStream.ToArray still returns the contents after Close.
                            ms.Close();
                            lData = ms.ToArray();
                        }
                    }

                    // The second argument of DeleteRateRules is true for channels that are not
                    // online.
                    if (SdlCache.ListIsNullOrEmpty<RateRule.Rule>(pRateRules) ||
                        SdlCache.PMS2WEB.DeleteRateRules(lData, !SdlCache.IsOnlineChannel(pChannelID)))
                    {
                        // Only the online branch fills lDests2, so replacements are uploaded only
                        // for online channels.
                        if (!SdlCache.ListIsNullOrEmpty<RateRule>(lDests2))
                        {
                            lData = null;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                BinaryFormatter bf = new BinaryFormatter();
                                bf.Serialize(ms, lDests2);
                                lData = ms.ToArray();
                            }

                            return SdlCache.PMS2WEB.UploadRateRules(lData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not de activate rate rules", ex);
            }

            return true;
        }

        /// <summary>
        /// Sets the active venue's CalendarDisplay to the chosen rate IDs joined by commas; for
        /// example, 12 and 7 give "12,7". One or two IDs are accepted. With more the field keeps
        /// its old value, and with none or null it is cleared. In every case the venue is reloaded
        /// from the database, saved and stored back as SdlCache.ActiveVenue, and true is returned
        /// unless an exception is thrown.
        /// </summary>
        public static bool UpdateCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
        {
            try
            {
                SdlUtils.SdlVenueInfo lVenueInfo = SdlUtils.SdlCache.ActiveVenueFromDB;

                if (pRateNameIDs != null && pRateNameIDs.Count > 0)
                {
                    if (pRateNameIDs.Count <= 2)
                    {
                        string lStr = string.Empty;
                        for (int i = 0; i < pRateNameIDs.Count; i++)
                        {
                            if (i > 0) lStr += ",";

                            lStr += pRateNameIDs[i].ToString();
                        }

                        if (!string.IsNullOrEmpty(lStr))
                            lVenueInfo.CalendarDisplay = lStr;
                    }
                }
                else if (!string.IsNullOrEmpty(lVenueInfo.CalendarDisplay)) lVenueInfo.CalendarDisplay = string.Empty;

                lVenueInfo.Save();

                SdlCache.ActiveVenue = lVenueInfo;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not Get Update alendar Display Rates", ex);
            }

            return true;
        }

        /// <summary>
        /// Maps single-letter units to words. Any other value, including null, is returned
        /// unchanged.
        /// </summary>
        private static string getOffsetTypeString(string pOffsetType)
        {
            switch (pOffsetType)
            {
                case "H":
                    return "Hours";
                case "D":
                    return "Days";
                case "M":
                    return "Months";
                case "Y":
                    return "Years";
            }
            return pOffsetType;
        }

        /// <summary>
        /// Display text for a rule type; unknown types give an empty string.
        /// </summary>
        private static string getRuleType(int pRuleTypeID)
        {

            switch (pRuleTypeID)
            {
                case (int)SPMS2CRS.SdlDB.RateRuleType.Closed:
                    return "Closed";
                case (int)SPMS2CRS.SdlDB.RateRuleType.ClosedOnArrival:
                    return "Closed On Arrival";
                case (int)SPMS2CRS.SdlDB.RateRuleType.ClosedOnDeparture:
                    return "Closed On Departure";
                case (int)SPMS2CRS.SdlDB.RateRuleType.MaxLengthOfStay:
                    return "Max LOS";
                case (int)SPMS2CRS.SdlDB.RateRuleType.MinLengthOfStay:
                    return "Min LOS";
                case (int)SPMS2CRS.SdlDB.RateRuleType.MaxAdvance:
                    return "Max Advance";
                case (int)SPMS2CRS.SdlDB.RateRuleType.MinAdvance:
                    return "Min Advance";
            }

            return string.Empty;
        }

        /// <summary>
        /// Makes sure both package extras categories exist on the channel and writes their remote
        /// IDs into the ref parameters. An ID already above zero is kept. Otherwise the category is
        /// looked up by name and created when the lookup gives nothing. The first creation failure
        /// returns a failed response and leaves later IDs untouched.
        /// </summary>
        private ResponseStruct createCRSPackageCategories(ref int pCRSExtrasProductTypeID, ref int pCRSExtrasTaxedProductTypeID, int pChannelID)
        {
            ResponseStruct lResponse = new ResponseStruct() { Result = true, MessageText = "" };

            if (pCRSExtrasProductTypeID <= 0)
            {
                // The lookup is by type name, which must match the names
                // createCRSProdPackageCategory creates.
                SdlCache.PMS2WEB.ProductTypeExists(pChannelID, mVenueID, "Package Extras", -1, out pCRSExtrasProductTypeID);
                if (pCRSExtrasProductTypeID <= 0)
                {
                    pCRSExtrasProductTypeID = createCRSProdPackageCategory(pChannelID, false);
                    if (pCRSExtrasProductTypeID <= 0)
                    {
                        return lResponse = new ResponseStruct { Result = false, MessageText = "Could not upload Package Products Category, please try again !" };
                    }
                }
            }

            if (pCRSExtrasTaxedProductTypeID <= 0)
            {
                SdlCache.PMS2WEB.ProductTypeExists(pChannelID, mVenueID, "Package Extras (Taxed)", -1, out pCRSExtrasTaxedProductTypeID);
                if (pCRSExtrasTaxedProductTypeID <= 0)
                {
                    pCRSExtrasTaxedProductTypeID = createCRSProdPackageCategory(pChannelID, true);
                    if (pCRSExtrasTaxedProductTypeID <= 0)
                    {
                        return lResponse = new ResponseStruct { Result = false, MessageText = "Could not upload Package Products Category, please try again !" };
                    }
                }
            }

            return lResponse;
        }

        /// <summary>
        /// Creates one package extras category for this venue and channel and returns its remote
        /// ID. pTaxed chooses "Package Extras" or "Package Extras (Taxed)" for both the name and
        /// the description, and both levies are off. The boolean result of UploadProductTypeInfo is
        /// not checked; callers judge success by whether the ID is above zero.
        /// </summary>
        private int createCRSProdPackageCategory(int pChannelID, bool pTaxed)
        {
            int lProdTypeID = -1;
            SPMS2CRS.SdlProductType lInfo = new SPMS2CRS.SdlProductType()
            {
                ChannelID = pChannelID,
                VenueID = mVenueID,
                Type = pTaxed ? "Package Extras (Taxed)" : "Package Extras",
                Description = pTaxed ? "Package Extras (Taxed)" : "Package Extras",
                Levy1Applied = false,
                Levy2Applied = false,
                Taxed = pTaxed
            };

            byte[] lData2;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, lInfo);
                lData2 = ms.ToArray();
            }

            SdlCache.PMS2WEB.UploadProductTypeInfo(lData2, out lProdTypeID);

            return lProdTypeID;
        }

        /// <summary>
        /// Sends one local product as a package extra in the given category and returns the upload
        /// call's result. pCRSProductID is the matched remote product ID, or -1 when none matched.
        /// The product is hidden from web display, limited to a quantity of 1 and priced from the
        /// local product. It carries the local ID in PMSProductID, which later matching reads. The
        /// remote ID returned by the call is not used.
        /// </summary>
        private bool uploadProductToCRSPackageCatrgory(SdhProduct pPMSProd, int pChannelID, int pCRSProductTypeID, bool pTaxed, int pCRSProductID)
        {
            SPMS2CRS.SdlProduct lInfo = new SPMS2CRS.SdlProduct()
            {
                ProductID = pCRSProductID,
                VenueID = mVenueID,
                ChannelID = pChannelID,
                Code = pPMSProd.Name,
                Description = pPMSProd.Description,
                DisplayOnWeb = false,
                MaxQuantity = 1,
                Type = pTaxed ? "Package Extras (Taxed)" : "Package Extras",
                Price = Convert.ToDecimal(pPMSProd.Price),
                ProductTypeID = pCRSProductTypeID,
                PMSProductID = pPMSProd.ProductID
            };

            int lResult = -1;

            byte[] lData2;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, lInfo);
                lData2 = ms.ToArray();
            }
            if (!SdlCache.PMS2WEB.UploadProductInfo(lData2, out lResult))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists the extra product IDs of a package rate from the current month's rate values.
        /// Returns null with a message when an extra uses the Single rate type or when there are
        /// more than ten extras. Returns an empty list when there are no extras or no rate values.
        /// pMessage is always assigned and is empty on success.
        /// </summary>
        public List<int> GetPackageProducts(int pRateNameID, out string pMessage)
        {
            pMessage = string.Empty;
            List<int> lPkgProds = new List<int>();
            SdhMonthRates lMonthRates = new SdhMonthRates();
            // Only the current month is read, so extras set up only in other months are not
            // listed.
            lMonthRates.Load(pRateNameID, DateTime.Now.Month, DateTime.Now.Year);

            if (lMonthRates.mRateVals != null)
            {
                foreach (SdhMonthRates.kRateVals lVals in lMonthRates.mRateVals)
                {
                    if (lVals.mProductID >= 0)
                    {
                        if (lVals.mRateType == (int)RateType.Single)
                        {
                            pMessage = "Package rate selected has an invalid rate for the Extra product, " + SdhProducts.GetProductDescription(lVals.mProductID)
                                      + ".\nRates for the extras must be a Per Person or Per Unit rate";
                            return null;
                        }

                        lPkgProds.Add(lVals.mProductID);
                    }
                }

                if (lPkgProds.Count > 10)
                {
                    pMessage = "Maximum 10 extra products per package permitted.\nPlease correct.";
                    return null;
                }
            }

            return lPkgProds;
        }

        /// <summary>
        /// Uploads package extras for an own-website channel. Categories are found or created on
        /// pChannelID; then each local extra is matched against the venue's remote products, as in
        /// UploadVenueChannelRates, and uploaded to pOwnWebsiteChanneID. A failed product upload
        /// does not stop the loop: the response records the failure and names the last product that
        /// failed. Category failures return at once.
        /// </summary>
        public ResponseStruct UploadPackageProducts(List<int> pPackageProductIDs, int pChannelID, int pOwnWebsiteChanneID)
        {
            ResponseStruct lResponse = new ResponseStruct() { Result = true, MessageText = "" };

            int lCRSExtrasProductTypeID = -1, lCRSExtrasTaxedProductTypeID = -1,
                lCRSProductTypeID;
            bool lCreateCRSProductExtra = false, lResidualVariables = false;

            // Both category IDs start at -1, so the lookup runs on every call.
            lResponse = createCRSPackageCategories(ref lCRSExtrasProductTypeID, ref lCRSExtrasTaxedProductTypeID, pChannelID);
            if (!lResponse.Result) return lResponse;

            SPMS2CRS.SdlProduct[] lCRSProds = loadProductsFromWeb();

            foreach (int lDataID in pPackageProductIDs)
            {
                SdhProduct lPMSProd = SdhProducts.GetProduct(lDataID);

                if (lPMSProd != null && SdlCache.IsNonAccommodation(lPMSProd.ProductID) && lPMSProd.IsActive && lPMSProd.ProductID == lDataID)
                {
                    List<int> lTaxIDs = SdhTaxes.GetTaxIDs(lPMSProd.ProductTypeID);
                    lResidualVariables = lTaxIDs != null && lTaxIDs.Count > 0;
                    lCRSProductTypeID = lResidualVariables ? lCRSExtrasTaxedProductTypeID : lCRSExtrasProductTypeID;
                    lCreateCRSProductExtra = true;

                    int ProdKey = -1;
                    if (lCRSProds != null)
                    {
                        foreach (SPMS2CRS.SdlProduct lCRSProd in lCRSProds)
                        {
                            if (lCRSProd.ProductTypeID == lCRSProductTypeID)
                            {
                                if (lPMSProd.ProductID == lCRSProd.PMSProductID)
                                {
                                    if (lCRSProd.Code != lPMSProd.Name || lCRSProd.Description != lPMSProd.Description)
                                    {
                                        ProdKey = lCRSProd.ProductID;
                                    }
                                    else
                                    {
                                        lCreateCRSProductExtra = false;
                                    }

                                    break;
                                }
                                else if (lCRSProd.Code == lPMSProd.Name && lCRSProd.Description == lPMSProd.Description)
                                {
                                    if (lPMSProd.ProductID != lCRSProd.PMSProductID)
                                    {
                                        ProdKey = lCRSProd.ProductID;
                                    }
                                    else
                                    {
                                        lCreateCRSProductExtra = false;
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    // Products go to pOwnWebsiteChanneID while categories were resolved on
                    // pChannelID; UploadVenueChannelRates passes the same value for both.
                    if (lCreateCRSProductExtra && !uploadProductToCRSPackageCatrgory(lPMSProd, pOwnWebsiteChanneID, lCRSProductTypeID, lResidualVariables, ProdKey))
                    {
                        lResponse = new ResponseStruct()
                        {
                            Result = false,
                            MessageText = "Could not upload Own Website Package Product, "
                                    + lPMSProd.Name + " - " + lPMSProd.ProductID + ", please try again !"
                        };
                    }
                }
            }

            return lResponse;
        }


        /// <summary>
        /// Downloads the venue's remote products as a BinaryFormatter array and returns null when
        /// the download reports failure. Exceptions are logged and rethrown wrapped.
        /// </summary>
        public SPMS2CRS.SdlProduct[] loadProductsFromWeb()
        {
            SPMS2CRS.SdlProduct[] CRSProducts = null;

            try
            {
                byte[] lData = null;
                if (SdlCache.PMS2WEB.DownloadVenueProducts(mVenueID, out lData))
                {
                    using (MemoryStream ms = new MemoryStream(lData))
                    {
                        BinaryFormatter formatter = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                        CRSProducts = (SPMS2CRS.SdlProduct[])formatter.Deserialize(ms);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception("Could not download venue products", ex);
            }

            return CRSProducts;
        }

        /// <summary>
        /// Sends the local rate name record for this venue and channel. The name and description
        /// are trimmed, and the record is flagged active, changed and a month rate, with package
        /// status taken from the cache. Any exception, including a NullReferenceException from Trim
        /// on a null name or description, makes it return false instead of throwing.
        /// </summary>
        public bool UploadRateName(int pRateNameID)
        {
            try
            {
                string lRateName = SdhRateNames.GetRateName(pRateNameID);
                string lRateDesc = SdhRateNames.getRateDescription(pRateNameID);
                bool lIsPackage = SdlCache.GetRateIsPackage(pRateNameID);

                SPMS2CRS.SdhRateName lInfo = new SPMS2CRS.SdhRateName()
                {
                    RateNameID = pRateNameID,
                    Name = lRateName.Trim(),
                    Description = lRateDesc.Trim(),
                    IsMonthRate = true,
                    IsInternet = false,
                    IsPackage = lIsPackage,
                    HasChanged = true,
                    IsActive = true,
                    VenueID = mVenueID,
                    ChannelID = mChannelID,
                    ConfOnlyRate = false
                };

                byte[] lData2;
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, lInfo);
                    lData2 = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadRateName(lData2);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads a rate to the channel: first its name through UploadRateName, then one SdhRate
        /// per saved month from the current month on, built the same way as in UploadRateInfo.
        /// Returns false for IDs of zero or less, when the name upload fails or when a month upload
        /// fails. Returns true when every qualifying month was sent or there were none. Exceptions
        /// are logged and rethrown with a resource message.
        /// </summary>
        public bool UploadRate(int pRateNameID)
        {
            if (pRateNameID <= 0) return false;
            bool lResult = true;

            try
            {
                // The name is sent before any month values, and a failed name upload returns false
                // before any month is sent.
                if (!UploadRateName(pRateNameID)) return false;

                int lCounter = 0;
                SPMS2CRS.SdhRate lRate;
                List<SdhMonthRates> lMonthRates = new List<SdhMonthRates>();

                List<DateTime> lSavedDates = SdhMonthRates.GetAccomSavedDates(pRateNameID);

                // Only months from the current month on are loaded, using the same test as in
                // UploadRateInfo.
                for (int lDates = 0; lDates < lSavedDates.Count; lDates++)
                {
                    if (lSavedDates[lDates].Year > DateTime.Now.Year ||
                        (lSavedDates[lDates].Year == DateTime.Now.Year && lSavedDates[lDates].Month >= DateTime.Now.Month))
                    {
                        lMonthRates.Add(new SdhMonthRates(lSavedDates[lDates].Month, lSavedDates[lDates].Year, pRateNameID));
                    }
                }

                if (lMonthRates != null)
                {
                    foreach (SdhMonthRates lRates in lMonthRates)
                    {
                        if (lRates.mRateVals != null)
                        {
                            if (lRates.mRateVals[0].mYear >= DateTime.Now.Year &&
                                (lRates.mRateVals[0].mYear > DateTime.Now.Year || (lRates.mRateVals[0].mYear == DateTime.Now.Year && lRates.mRateVals[0].mMonth >= DateTime.Now.Month)))
                            {
                                lRate = new SPMS2CRS.SdhRate();
                                List<SPMS2CRS.SdhRate.RateValues> lRateVals = new List<SPMS2CRS.SdhRate.RateValues>();

                                for (int i = 0; i < lRates.mRateVals.Count; i++)
                                {
                                    // Package rows and rows with a product ID of zero or less are
                                    // sent; non-package rows with a positive product ID are not.
                                    if (lRates.mRateVals[i].mIsPackage || lRates.mRateVals[i].mProductID <= 0)
                                    {
                                        bool lUploadSgl = false, lUploadPP = false, lUploadExtraAdults = false;

                                        // The group selection matches UploadRateInfo's, but it
                                        // depends on this object's channel record rather than on
                                        // mChannelID and a parameter. A null channel sends every
                                        // group, own-website sends the single group only for rows
                                        // with a product type, and other channels send the
                                        // per-unit group only for rows with a product type.
                                        if (mVenueChannelInfo.mChannel == null)
                                        {
                                            lUploadSgl = lUploadPP = lUploadExtraAdults = true;
                                        }
                                        else if (mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                                        {
                                            lUploadSgl = lRates.mRateVals[i].mProductTypeID > 0;
                                            lUploadPP = lUploadExtraAdults = true;
                                        }
                                        else
                                        {
                                            lUploadPP = lRates.mRateVals[i].mProductTypeID > 0;
                                            lUploadSgl = lUploadExtraAdults = true;
                                        }

                                        SPMS2CRS.SdhRate.RateValues lRateVal = new SPMS2CRS.SdhRate.RateValues();

                                        lRateVal.mMonthRateID = lRates.mRateVals[i].mMonthRateID;
                                        lRateVal.mProductID = lRates.mRateVals[i].mProductID;
                                        lRateVal.mProductTypeID = lRates.mRateVals[i].mProductTypeID;
                                        lRateVal.mVenueID = lRates.mRateVals[i].mVenueID;
                                        lRateVal.mMonth = lRates.mRateVals[i].mMonth;
                                        lRateVal.mYear = lRates.mRateVals[i].mYear;
                                        lRateVal.mRateType = lRates.mRateVals[i].mRateType;
                                        lRateVal.mRateNameID = lRates.mRateVals[i].mRateNameID;
                                        lRateVal.mIsActive = lRates.mRateVals[i].mIsActive;
                                        lRateVal.mIsPackage = lRates.mRateVals[i].mIsPackage;

                                        // Arrays are sized from the source counts even for groups
                                        // that are not copied, so those groups go out as zeros.
                                        lRateVal.mSingle = new decimal[lRates.mRateVals[i].mAdult1.Count];
                                        lRateVal.mSharing = new decimal[lRates.mRateVals[i].mAdult2.Count];
                                        lRateVal.mExtraAdult = new decimal[lRates.mRateVals[i].mAdult3.Count];
                                        lRateVal.mAdult4 = new decimal[lRates.mRateVals[i].mAdult4.Count];
                                        lRateVal.mAdult5 = new decimal[lRates.mRateVals[i].mAdult5.Count];
                                        lRateVal.mAdult6 = new decimal[lRates.mRateVals[i].mAdult6.Count];
                                        lRateVal.mAdult7 = new decimal[lRates.mRateVals[i].mAdult7.Count];
                                        lRateVal.mAdult8 = new decimal[lRates.mRateVals[i].mAdult8.Count];
                                        lRateVal.mAdult9p = new decimal[lRates.mRateVals[i].mAdult9p.Count];
                                        lRateVal.mChild1 = new decimal[lRates.mRateVals[i].mChild1.Count];
                                        lRateVal.mChild2 = new decimal[lRates.mRateVals[i].mChild2.Count];
                                        lRateVal.mChild3 = new decimal[lRates.mRateVals[i].mChild3.Count];
                                        lRateVal.mUnit = new decimal[lRates.mRateVals[i].mUnit.Count];

                                        lRateVal.mAdultpp = new decimal[lRates.mRateVals[i].mAdultpp.Count];
                                        lRateVal.mChild1pp = new decimal[lRates.mRateVals[i].mChild1pp.Count];
                                        lRateVal.mChild2pp = new decimal[lRates.mRateVals[i].mChild2pp.Count];
                                        lRateVal.mChild3pp = new decimal[lRates.mRateVals[i].mChild3pp.Count];

                                        lRateVal.mQuantity = new int[lRates.mRateVals[i].mQuantity.Count];


                                        if (lUploadSgl)
                                        {
                                            // Exactly DAYS_IN_LARGEST_MONTH values are copied per
                                            // array, so each source list must hold at least that
                                            // many.
                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mSingle[lCounter] = lRates.mRateVals[i].mAdult1[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mSharing[lCounter] = lRates.mRateVals[i].mAdult2[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mExtraAdult[lCounter] = lRates.mRateVals[i].mAdult3[lCounter];
                                            }


                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult4[lCounter] = lRates.mRateVals[i].mAdult4[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult5[lCounter] = lRates.mRateVals[i].mAdult5[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult6[lCounter] = lRates.mRateVals[i].mAdult6[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult7[lCounter] = lRates.mRateVals[i].mAdult7[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult8[lCounter] = lRates.mRateVals[i].mAdult8[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdult9p[lCounter] = lRates.mRateVals[i].mAdult9p[lCounter];
                                            }


                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild1[lCounter] = lRates.mRateVals[i].mChild1[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild2[lCounter] = lRates.mRateVals[i].mChild2[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild3[lCounter] = lRates.mRateVals[i].mChild3[lCounter];
                                            }

                                        }

                                        if (lUploadPP)
                                        {
                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mUnit[lCounter] = lRates.mRateVals[i].mUnit[lCounter];
                                            }
                                        }

                                        if (lUploadExtraAdults)
                                        {
                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mAdultpp[lCounter] = lRates.mRateVals[i].mAdultpp[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild1pp[lCounter] = lRates.mRateVals[i].mChild1pp[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild2pp[lCounter] = lRates.mRateVals[i].mChild2pp[lCounter];
                                            }

                                            for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                            {
                                                lRateVal.mChild3pp[lCounter] = lRates.mRateVals[i].mChild3pp[lCounter];
                                            }
                                        }

                                        // Quantities are copied for every channel kind.
                                        for (lCounter = 0; lCounter < SBase.Constants.DAYS_IN_LARGEST_MONTH; lCounter++)
                                        {
                                            lRateVal.mQuantity[lCounter] = lRates.mRateVals[i].mQuantity[lCounter];
                                        }

                                        lRateVals.Add(lRateVal);
                                    }
                                }

                                lRate.mRateVals = lRateVals.ToArray();

                                byte[] lData2;
                                using (MemoryStream lStream = new MemoryStream())
                                {
                                    BinaryFormatter lBf = new BinaryFormatter();
                                    lBf.Serialize(lStream, lRate);
                                    lData2 = lStream.ToArray();
                                }

                                // The first failed month stops the loop with false, and later
                                // months are not sent.
                                if (!SdlCache.PMS2WEB.UploadRateInfo(lData2))
                                {
                                    lResult = false;
                                    break;
                                }
                                else
                                {
                                    lResult = true;
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                lResult = false;
                Utils.WriteLog(ex, Utils.LogType.LogFile);
                throw new Exception(SdlResources.getValue("strNotSaveRate"), ex);
            }

            return lResult;
        }
    }
}
