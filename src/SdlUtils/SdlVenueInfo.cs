/*
 * Holds every setting of one venue as public fields and moves them between this object and the
 * PmsDatabase.Venues table, matching rows by VenueID. The constructor finds the first stored row
 * with the ID and, through reflection, copies each public field from PmsDatabase.Copy of that row.
 * Save writes PmsDatabase.Copy of the whole object back, replacing the first row with the same
 * VenueID or appending a new one. UpdateCRSActive is the only path that changes a stored row in
 * place, and it changes just CRSActive, so other edits still need Save. Before the venue has ever
 * been saved, UpdateCRSActive changes only this object, until Save adds the row.
 */
using System;
using System.Collections;
using System.Reflection;

namespace SdlUtils
{
    [Serializable]
    public class SdlVenueInfo
    {
        public int VenueID;
        public string Name;
        public string AddressPostalAddress;
        public string AddressPostalProv;
        public string AddressPostalCode;
        public string AddressPostalCity;
        public int AddressPostalCntryID;
        public string AddressWorkAddress;
        public string AddressWorkProv;
        public string AddressWorkCode;
        public string AddressWorkCity;
        public int AddressWorkCntryID;
        public string AdminLastName;
        public string AdminFirstName;
        public string Child1Text;
        public string Child2Text;
        public string Child3Text;
        /// <summary>
        /// The three ArrayList fields (Location, FacilitiesProvided, ExtWebsites) start empty, so a
        /// venue that is not stored yet never has them null. Loading replaces them with whatever
        /// the stored row's copy holds.
        /// </summary>
        public ArrayList Location = new ArrayList();
        public int VenueType;
        public decimal SinglesFrom;
        public decimal DormsFrom;
        public decimal SharingFrom;
        public int StarGrading;
        public string VATRegNo;
        public string TelAfterHours;
        public string TelBusiness;
        public string TelFax;
        public string EmailManager;
        public string WebSite;
        public string ChildPolicy;
        public int MaxGuests;
        public string WebDescriptionShort;
        public string TermsAndConditions;
        public string Attractions;
        public string EventsActivities;
        public string LanguagesSpoken;
        public string TimeArrive;
        public string TimeDepart;
        public string Directions;
        public string WebCancellationPolicy;
        public string DistFromAirport;
        public string AirportName;
        public string Longitude;
        public string Latitude;
        public bool EnforceOnlineModeOfTravel;
        public bool EnforceBussinessSource;
        public ArrayList FacilitiesProvided = new ArrayList();
        public string WebCancellationPolicy2;
        public string GuestIdentification;
        public string InformArrivalTime;
        public bool Renovation;
        public DateTime RenovationFrom;
        public DateTime RenovationTo;
        public bool PayBeforeStay;
        public bool SecurityDeposit;
        public decimal SecurityDepositAmount;
        public bool TattooRestriction;
        public string PetsPolicy;
        public string ChildPolicy2;
        public bool HasRestaurant;
        public string AirportCode;
        public decimal TransportPrice;
        public decimal BreakfastPrice;
        public string JourneyTime;
        public bool TransportArranged;
        public string TransportType;
        public bool SaveCancelAsNoShow;
        public string GoogleMapsPin;
        public ArrayList ExtWebsites = new ArrayList();
        public bool SetIntCatTaxed;
        public int LogoImageID;
        /// <summary>
        /// CalendarDisplay starts as an empty string, not null, for a venue that is not stored yet.
        /// </summary>
        public string CalendarDisplay = string.Empty;
        public int DefaultReservationRateNameID;
        public int InterfaceUserID;
        public bool CRSActive;

        /// <summary>
        /// Loads the venue from the database; a venue not saved yet starts empty with this ID.
        /// </summary>
        public SdlVenueInfo(int pVenueID)
        {
            VenueID = pVenueID;
            SdlVenueInfo lRow = PmsDatabase.Venues.Find(V => V.VenueID == pVenueID);
            if (lRow != null)
            {
                lRow = PmsDatabase.Copy(lRow);
                // GetFields() returns only public fields. Every public field, including VenueID
                // and any added later, is copied without changing this loop, while a private field
                // would not be.
                foreach (FieldInfo lField in typeof(SdlVenueInfo).GetFields())
                    lField.SetValue(this, lField.GetValue(lRow));
            }
        }

        public void Save()
        {
            // FindIndex stops at the first row with this VenueID, which is the same row the
            // constructor loads.
            int lIndex = PmsDatabase.Venues.FindIndex(V => V.VenueID == VenueID);
            if (lIndex >= 0)
                PmsDatabase.Venues[lIndex] = PmsDatabase.Copy(this);
            else
                PmsDatabase.Venues.Add(PmsDatabase.Copy(this));
        }

        public void UpdateCRSActive(bool pActive)
        {
            CRSActive = pActive;
            // The stored row is changed in place rather than replaced, so only its CRSActive moves
            // and its other fields keep their stored values.
            SdlVenueInfo lRow = PmsDatabase.Venues.Find(V => V.VenueID == VenueID);
            if (lRow != null)
                lRow.CRSActive = pActive;
        }
    }
}
