/*
 * Pushes a venue's setup to the remote CRS service through SdlCache.PMS2WEB and reads back its
 * rate-to-channel mappings. Each Venue holds a venue ID and a channel ID set in the constructor.
 * Most methods act on that venue ID, while UploadVenueDetails takes its venue from the
 * SdlVenueInfo argument. Data for the service is packed into byte arrays with BinaryFormatter.
 * Venue details are first downloaded and deserialized, so fields not overwritten here keep their
 * remote values. Methods return a ResponseStruct with a result flag and message; some log and
 * rethrow errors, while UploadReservations and DeleteVenueInfoFromInternet log them and return a
 * failure response.
 */
using SdlUtils;
using SPMS2CRS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ChannelManagement.Functions.Hotels;
using SBase;

namespace ChannelManagement
{
    public class Venue
    {
        int mVenueID;
        int mChannelID;

        public Venue(int pVenueID, int pChannelID)
        {
            this.mVenueID = pVenueID;
            this.mChannelID = pChannelID;
        }

		/// <summary>
		/// Builds one RateStruct per usable rate-channel entry, then fills name, description, last
		/// date, package flag and display flag from the rate-name table. An empty list is returned
		/// when the service call fails or yields null; other errors are logged and rethrown
		/// wrapped.
		/// </summary>
		public List<ChannelManagementStructs.RateStruct> GetVenueChannelsRates()
		{
			try
			{
				string[] aVenueRateChannels;
				if (!SdlCache.PMS2WEB.GetVenueRateChannels(mVenueID, out aVenueRateChannels))
					return new List<ChannelManagementStructs.RateStruct>();
				if (aVenueRateChannels == null || aVenueRateChannels.Length < 0)
					return new List<ChannelManagementStructs.RateStruct>();

				List<ChannelManagementStructs.RateStruct> lRateParents = new List<ChannelManagementStructs.RateStruct>();

				// Loop Through all the rate Channels
				for (int i = 0; i < aVenueRateChannels.Length; i++)
				{
					// Entries look like "12-BDC,EXP", giving RateNameID 12 and Channels "BDC,EXP".
					// Entries with no dash, or with a non-numeric or non-positive ID, are skipped.
					// Only the text between the first and second dash is kept as Channels.
					var lParts = aVenueRateChannels[i].Split('-');
					if (lParts != null && lParts.Length > 1 && Int32.TryParse(lParts[0], out int lRateNameID) && lRateNameID > 0 && lParts[1] != null)
						lRateParents.Add(new ChannelManagementStructs.RateStruct
						{
							RateNameID = lRateNameID,
							Channels = lParts[1].Trim(),
						});
				}

				// Get venue display values
				var lDisplayParts = SdlCache.ActiveVenueFromDB.CalendarDisplay.Split(',');
				// Only the first two comma-separated values of CalendarDisplay are read, and
				// missing or unparsable ones stay 0. A 0 never matches, because every ID kept
				// above is positive. For "3,7" the array is [3,7]; for "5" it is [5,0].
				var lCalendarDisplayIndexes = new int[2];
				if (lDisplayParts != null && lDisplayParts.Length > 0)
				{
					for (int i = 0; i < lDisplayParts.Length && i < lCalendarDisplayIndexes.Length; i++)
						Int32.TryParse(lDisplayParts[i], out lCalendarDisplayIndexes[i]);
				}

				// Every rate name is scanned for each rate; if several rate names share an ID, the
				// last one's values end up in the struct.
				var lRateNames = SdhRateNames.LoadAll();
				for (int i = 0; i < lRateParents.Count; i++)
				{
					var lNewParent = lRateParents[i];
					for (int j = 0; j < lRateNames.Count; j++)
					{
						if (lRateParents[i].RateNameID == lRateNames[j].RateNameID)
						{
							// Is rate in displayed list
							bool lIsDisplayed = false;
							// Display is true when the rate ID equals either calendar display
							// value.
							for (int k = 0; k < lCalendarDisplayIndexes.Length; k++)
							{
								if (lCalendarDisplayIndexes[k] == lRateNames[j].RateNameID)
									lIsDisplayed = true;
							}

							lNewParent.Display = lIsDisplayed;
							lNewParent.RateName = lRateNames[j].Name;
							lNewParent.RateDescription = lRateNames[j].Description;
							lNewParent.LastDate = lRateNames[j].LastDate;
							lNewParent.IsPackage = lRateNames[j].IsPackage;
							// The list indexer returned a copy of the struct, so the updated copy
							// must be stored back. Without this the list would keep entries with
							// only RateNameID and Channels set.
							lRateParents[i] = lNewParent;
						}
					}
				}

				return lRateParents;
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex);
				throw new Exception("Could not Get Venue Channels Rates", ex);
			}
		}

		/// <summary>
		/// This function will upload details for the current venue to the channel management provider
		/// </summary>
		public Structs.ResponseStruct UploadVenueDetails(SdlVenueInfo pVenue, int pActiveUserID)
        {
            // Result stays false unless every step succeeds. MessageText ends up holding the last
            // failing step's text, or the success text.
            Structs.ResponseStruct lResp = new Structs.ResponseStruct();
            try
            {
                System.IO.MemoryStream lStream = new System.IO.MemoryStream();
                BinaryFormatter lFormatter = new BinaryFormatter();
                // Upload Venue Details
                bool lSuccess = true;

                // Get Rooms
                int lRooms = 0;

                // Counts active, non-hidden products that SdlCache treats as accommodation; with
                // no product list the count stays 0 and overwrites the downloaded room count.
                if (SdlCache.Products != null)
                {
                    foreach (SdhProduct lProduct in SdlCache.Products)
                    {
                        if (lProduct.IsActive && !lProduct.IsHidden)
                        {
                            if (SdlCache.IsAccommodation(lProduct.ProductID))
                                lRooms++;
                        }
                    }
                }

                // Get Venue Data and lromote to web enabled version
                byte[] lResult;
                SdlVenue lVenue = new SdlVenue();
                // Starts from the venue as the service currently holds it, so fields not set below
                // keep their remote values. If the download fails, a new empty SdlVenue is used
                // instead. The formatter resolves serialized type names through
                // CRSSerializationBinder.
                if (SdlCache.PMS2WEB.DownloadVenue(pVenue.VenueID, out lResult))
                {
                    using ( lStream = new System.IO.MemoryStream(lResult))
                    {
                        BinaryFormatter lFormatter2 = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                        lVenue = (SdlVenue)lFormatter2.Deserialize(lStream);
                    }
                }

                // Upload Venue Data
                lVenue.VenueID = pVenue.VenueID;
                lVenue.Rooms = lRooms;
                lVenue.Name = pVenue.Name;
                // Group names, technical contact and commission fields are blanked or zeroed here
                // whatever the downloaded venue held.
                lVenue.Groupname1 = "";
                lVenue.Groupname2 = "";
                lVenue.Groupname3 = "";
                lVenue.PostalAddress = pVenue.AddressPostalAddress;
                lVenue.PostalProv = pVenue.AddressPostalProv;
                lVenue.PostalCode = pVenue.AddressPostalCode;
                lVenue.PostalCity = pVenue.AddressPostalCity;
                lVenue.PostalCountryID = pVenue.AddressPostalCntryID;
                lVenue.PhysicalAddress = pVenue.AddressWorkAddress;
                lVenue.PhysicalProv = pVenue.AddressWorkProv;
                lVenue.PhysicalCode = pVenue.AddressWorkCode;
                lVenue.PhysicalCity = pVenue.AddressWorkCity;
                lVenue.PhysicalCountryID = pVenue.AddressWorkCntryID;
                lVenue.AdminLastname = pVenue.AdminLastName;
                lVenue.Child1Text = pVenue.Child1Text;
                lVenue.Child2Text = pVenue.Child2Text;
                lVenue.Child3Text = pVenue.Child3Text;
                lVenue.TechicalLastname = "";
                lVenue.TechicalFirstname = "";
                lVenue.TechicalCell = "";
                lVenue.TechicalTell = "";
                lVenue.TechicalFax = "";
                lVenue.TechicalEmail = "";
                lVenue.CommPerc = 0;
                lVenue.CommAmount = 0;
                lVenue.CommMontlyAmount = 0;
                lVenue.CommCurrency = 0;
                lVenue.CommAuthorised = 0;
                lVenue.Location = new System.Collections.ArrayList(pVenue.Location);
                lVenue.VenueType = pVenue.VenueType;
                lVenue.SinglesFrom = pVenue.SinglesFrom;
                lVenue.DormsFrom = pVenue.DormsFrom;
                lVenue.SharingFrom = pVenue.SharingFrom;
                lVenue.StarGrading = pVenue.StarGrading;
                // Tax applies only when a VAT registration number is present. The percentage comes
                // from the default tax setup; if that lookup throws, TaxPercentage keeps the value
                // the downloaded or new venue already had.
                lVenue.UseTax = !String.IsNullOrEmpty(pVenue.VATRegNo);
                if (lVenue.UseTax)
                {
                    try
                    {
                        // Try to set tax to first found tax setup
                        lVenue.TaxPercentage = (float)SdlCache.GetTaxInfo(SdlCache.GetDefaultTaxID()).mPercentage;
                    }
                    catch
                    {

                    }

                }
                lVenue.AdminFirstname = pVenue.AdminFirstName;
                lVenue.AdminCell = pVenue.TelAfterHours;
                lVenue.AdminTell = pVenue.TelBusiness;
                lVenue.AdminFax = pVenue.TelFax;
                lVenue.AdminEmail = pVenue.EmailManager;
                lVenue.Website = pVenue.WebSite;
                lVenue.ChildPolicy = pVenue.ChildPolicy;
                lVenue.MaxGuests = pVenue.MaxGuests;
                lVenue.WebDescriptionShort = pVenue.WebDescriptionShort;
                lVenue.TermsAndConditions = pVenue.TermsAndConditions;
                lVenue.Attractions = pVenue.Attractions;
                lVenue.EventsAcivities = pVenue.EventsActivities;
                lVenue.LanguagesSpoken = pVenue.LanguagesSpoken;
                lVenue.TimeArrive = pVenue.TimeArrive;
                lVenue.TimeDepart = pVenue.TimeDepart;
                lVenue.Directions = pVenue.Directions;
                lVenue.WebCancellationPolicy = pVenue.WebCancellationPolicy;
                lVenue.DistFromAirport = pVenue.DistFromAirport;
                lVenue.AirportName = pVenue.AirportName;
                lVenue.Longitude = pVenue.Longitude;
                lVenue.Latitude = pVenue.Latitude;
                lVenue.EnforceModeOfTravel = pVenue.EnforceOnlineModeOfTravel;
                lVenue.EnforceBusinessSource = pVenue.EnforceBussinessSource;
                // Maps reservation status IDs 0 to 4 onto the provisional, confirmed, in-house,
                // checked-out and inactive colour fields as HTML colour strings; any other ID is
                // ignored.
                foreach (SdlReservationStatus lReservationStat in SdlCache.ReservationStatuses)
                {
                    string lFontColor = lReservationStat.FontColor.ToHtmlColor();
                    string lFillColor = lReservationStat.FillColor.ToHtmlColor();
                    switch (lReservationStat.ReservationStatusID)
                    {
                        case 0:
                            lVenue.ProvisionalStatusFontColour = lFontColor;
                            lVenue.ProvisionalStatusFillColour = lFillColor;
                            break;
                        case 1:
                            lVenue.ConfirmedStatusFontColour = lFontColor;
                            lVenue.ConfirmedStatusFillColour = lFillColor;
                            break;
                        case 2:
                            lVenue.InHouseStatusFontColour = lFontColor;
                            lVenue.InHouseStatusFillColour = lFillColor;
                            break;
                        case 3:
                            lVenue.CheckedOutStatusFontColour = lFontColor;
                            lVenue.CheckedOutStatusFillColour = lFillColor;
                            break;
                        case 4:
                            //In Active
                            //Stored as ActiveStatus for easier upload on the web
                            lVenue.ActiveOutStatusFontColour = lFontColor;
                            lVenue.ActiveOutStatusFillColour = lFillColor;
                            break;
                    }
                }
                // Replaces the Location list assigned earlier with the string form of each entry;
                // FacilitiesProvided is rebuilt the same way below.
                lVenue.Location = new System.Collections.ArrayList();
                for (int i = 0; i < pVenue.Location.Count; i++)
                {
                    lVenue.Location.Add(pVenue.Location[i].ToString());
                }


                lVenue.FacilitiesProvided = new System.Collections.ArrayList();
                for (int i = 0; i < pVenue.FacilitiesProvided.Count; i++)
                {
                    lVenue.FacilitiesProvided.Add(pVenue.FacilitiesProvided[i].ToString());
                }

                lVenue.WebCancellationPolicy2 = pVenue.WebCancellationPolicy2;
                lVenue.GuestIdentification = pVenue.GuestIdentification;
                lVenue.InformArrivalTime = pVenue.InformArrivalTime;
                lVenue.Renovation = pVenue.Renovation;
                lVenue.RenovationFrom = pVenue.RenovationFrom;
                lVenue.RenovationTo = pVenue.RenovationTo;
                lVenue.PayBeforeStay = pVenue.PayBeforeStay;
                lVenue.SecurityDeposit = pVenue.SecurityDeposit;
                lVenue.SecurityDepositAmount = pVenue.SecurityDepositAmount;
                lVenue.TattooRestriction = pVenue.TattooRestriction;
                lVenue.PetsPolicy = pVenue.PetsPolicy;
                lVenue.ChildPolicy2 = pVenue.ChildPolicy2;
                lVenue.HasRestaurant = pVenue.HasRestaurant;
                lVenue.AirportCode = pVenue.AirportCode;
                lVenue.TransportPrice = pVenue.TransportPrice;
                lVenue.BreakfastPrice = pVenue.BreakfastPrice;
                lVenue.JourneyTime = pVenue.JourneyTime;
                lVenue.TransportArranged = pVenue.TransportArranged;
                lVenue.TransportType = pVenue.TransportType;
                lVenue.SaveCancelAsNoShow = pVenue.SaveCancelAsNoShow;
                lVenue.GoogleMapsPin = pVenue.GoogleMapsPin;
                // ExtWebsites gets its own ArrayList holding the source entries.
                lVenue.ExtWebsites = new System.Collections.ArrayList();
                lVenue.ExtWebsites.AddRange(pVenue.ExtWebsites);
                lVenue.SetIntCatTaxed = pVenue.SetIntCatTaxed;

                // The logo is embedded only when its image ID is positive; it is also uploaded on
                // its own further down.
                var lImage = new SdlImage(pVenue.LogoImageID);
                if (lImage.ImageID > 0)
                    lVenue.LogoImage = lImage.Image;

                // Upload To CRS
                using (lStream = new System.IO.MemoryStream())
                {
                    // The using block closes lStream, but MemoryStream.ToArray still returns the
                    // written bytes after closing, and the upload call below relies on that.
                    BinaryFormatter lFormatter3 = new BinaryFormatter();
                    lFormatter3.Serialize(lStream, lVenue);
                }

                // The upload is tried only while CRSSync is on, and a successful upload marks the
                // venue CRS-active. When CRSSync is off, the check below replaces the generic
                // failure message with the inactive-CRS one.
                if (SdlCache.Interfaces.CRSSync && SdlCache.PMS2WEB.UploadVenueInfo(lStream.ToArray()))
                {
                    // Uploaded, set activity
                    pVenue.UpdateCRSActive(true);
                }
                else
                {
                    lResp.MessageText = "Could not upload venue details, please try again !";
                    lSuccess = false;
                }

                // Check CRS interface is sync'ed
                if (!SdlCache.Interfaces.CRSSync)
                {
                    lResp.MessageText = "Could not upload venue details, CRS is Inactive, please try again !";
                    lSuccess = false;
                }

                // Upload Venue Logo
                if (lSuccess)
                {
                    // Runs only after a successful details upload. A positive logo image ID sends
                    // the serialized image to the SdVenues LogoImage slot; otherwise a delete
                    // request is sent for that slot. A failed logo upload makes the whole result
                    // false.
                    lImage = new SdlImage(pVenue.LogoImageID);
                    if (lImage.ImageID > 0)
                    {
                        // Serialize for upload
                        lStream = new System.IO.MemoryStream();
                        BinaryFormatter lFormatter4 = new BinaryFormatter();
                        lFormatter4.Serialize(lStream, lImage.Image);
                        lStream.Close();

                        // Upload logo
                        if (!SdlCache.PMS2WEB.UploadImageInfo(lStream.ToArray(), "SdVenues", "LogoImage", pVenue.VenueID, -1, ""))
                        {
                            lResp.MessageText = "Could not upload logo image, please try again !";
                            lSuccess = false;
                        }
                    }
                    else
                    {
                        SdlCache.PMS2WEB.DeleteImageInfo("SdVenues", "LogoImage", pVenue.VenueID, -1, "");
                    }
                }

                // Store status
                if (lSuccess)
                {
                    // Store Success activity
                    SdlActivityLog.AddActivity("User successfully uploaded Venue details (Internet)", Enums.ActivityCategory.Control, -1, pActiveUserID);

                    lResp.MessageText = "Venue details uploaded successfully !";
                }

                // Response
                lResp.Result = lSuccess;
            }
            catch (Exception ex)
            {
                lResp.MessageText = "Could not upload venue details, please try again !";
                Utils.WriteLog(ex);
                throw new Exception("Could not upload venue details", ex);
            }

            return lResp;
        }

        /// <summary>
        /// This function will upload venue channels to the channel management provider
        /// </summary>
        public Structs.ResponseStruct UploadVenueChannels(List<Structs.UploadVenueChannelModel> pData, int pActiveUserID)
        {
            // Starts as success; only a failed service upload turns it to false.
            Structs.ResponseStruct lResp = new Structs.ResponseStruct { Result = true, MessageText = " Venue Channels Uploaded successfully." };
            try
            {
                // Incoming models only update venue channels that already exist. A model whose
                // ChannelID matches none is ignored, and existing channels with no model are
                // uploaded unchanged.
                List<VenueChannelInfo> lExistingVenueChannels = VenueChannels.GetVenueChannels(mVenueID);

                foreach (var lSdlChannel in pData)
                {
                    foreach (var lVenChannel in lExistingVenueChannels)
                    {
                        // Only the first existing entry with a matching ChannelID is updated.
                        // CurrencySymbol is looked up from the currency number, not taken from the
                        // model.
                        if (lVenChannel.mChannel.ChannelID == lSdlChannel.ChannelID)
                        {
                            lVenChannel.mChannel.CommissionDeducted = lSdlChannel.CommDeducted;
                            lVenChannel.mVenueChannel.SaveComms = lSdlChannel.SaveComms;
                            lVenChannel.mVenueChannel.CommissionPerc = (float)lSdlChannel.CommPerc;
                            lVenChannel.mVenueChannel.CurrencyNumber = lSdlChannel.CurrencyNumber;
                            lVenChannel.mVenueChannel.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(lSdlChannel.CurrencyNumber);
                            break;
                        }
                    }
                }

                byte[] aResult;
                using (MemoryStream lStream = new MemoryStream())
                {
                    BinaryFormatter lFormatter = new BinaryFormatter();
                    // The whole existing list is sent as one serialized array, whether or not each
                    // entry was updated.
                    lFormatter.Serialize(lStream, lExistingVenueChannels.ToArray());
                    aResult = lStream.ToArray();
                }

                // Only the boolean result is used; on failure the caller gets a fixed message.
                if (!SdlCache.PMS2WEB.UploadVenueChannels(aResult, out string oMessage))
                {
                    lResp.Result = false;
                    lResp.MessageText = "Could not upload Venue Channels";
                }

            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not upload Venue Channels", ex);
            }

            return lResp;
        }

        /// <summary>
        /// This function will upload reservations to the channel management provider.
        /// We first delete all reservations and upload all reservations to RMS. 
        /// </summary>
        public Structs.ResponseStruct UploadReservations(int pActiveUserID)
        {
            // These initial values are replaced by resource texts on success or by a fixed failure
            // message. Unlike the upload methods above, an exception here is logged and reported
            // in the response, not rethrown.
            Structs.ResponseStruct lResp = new Structs.ResponseStruct();
            lResp.Result = true;
            lResp.MessageText = "Reservations Uploaded successfully.";
            try
            {
                // Delete all active reservations
                SdlCache.PMS2WEB.DeleteAllReservations(mVenueID);

				// Reset all CRSIDs to -1
				SdhReservation.ResetCRSIDs("");
				// Resending comes after the remote delete and the local CRS ID reset, so
				// reservations go out again to an emptied remote store.
				SRSInterface.ResendSRSReservations(); // For internal interfaces

				// Store success activity
				SdlActivityLog.AddActivity("User successfully uploaded reservations", Enums.ActivityCategory.Control, -1, pActiveUserID);

                // Done                
                lResp = new Structs.ResponseStruct
                {
                    Result = true,
                    CaptionText = SdlResources.getValue("strResult"),
                    MessageText = SdlResources.getValue("strResUpdateSucc"),
                };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
				lResp = new Structs.ResponseStruct
				{
					Result = false,
					MessageText = "Could not upload reservations, please try again !",
				};
            }
            return lResp;
        }

        /// <summary>
        /// This function will sent a request to the RMS to remove all venue info
        /// </summary>
        /// <returns>True to indicate that the venue has been removed</returns>
        public Structs.ResponseStruct DeleteVenueInfoFromInternet(int pActiveUserID)
        {
			// Defaults to a failure response. It is returned unchanged when the service reports
			// that the delete failed or when an exception is thrown; exceptions are only logged.
			Structs.ResponseStruct response = new Structs.ResponseStruct
			{
				Result = false,
				CaptionText = SdlResources.getValue("strResult"),
				MessageText = SdlResources.getValue("strNotRemVen"),
			};

			try
			{
				// After a successful remote delete, the local venue is marked CRS-inactive, the
				// reverse of UploadVenueDetails. The message adds the restart text resource.
				if (SdlCache.PMS2WEB.DeleteVenueInfo(mVenueID))
				{
					// Set Active Status
					new SdlVenueInfo(mVenueID).UpdateCRSActive(false);

					// Done
					response = new Structs.ResponseStruct
					{
						Result = true,
						CaptionText = SdlResources.getValue("strResult"),
						MessageText = SdlResources.getValue("strVenInfoRem") + "\n\n" + SdlResources.getValue("strRestartServ"),
					};

					// Store Success activity
					SdlActivityLog.AddActivity("User successfully removed venue from internet", Enums.ActivityCategory.Control, -1, pActiveUserID);
				}
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex);
			}

			return response;
        }
    }
}
