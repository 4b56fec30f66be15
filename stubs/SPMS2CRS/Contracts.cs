// Stand-in for the CRS web service's contract (the channel-management service is not
// available here): the types that cross it as BinaryFormatter payloads, with the fields
// that the ChannelManagement code and the CRS stand-in (CRSService.cs) use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>
    /// Plain data holders with public fields and no behaviour; every class and struct here, nested
    /// ones included, is marked Serializable. The one value with set meanings is RateRuleType,
    /// whose members run from Closed = 1 to MinAdvance = 7. A RateRule whose Type is never set
    /// therefore holds 0, which names no member.
    /// </summary>
    [Serializable]
    public class SdlChannel
    {
        public int ChannelID;
        public string Name;
        public bool OwnWebsiteChannel;
        public bool CommissionDeducted;
    }

    [Serializable]
    public class SdlVenueChannel
    {
        public int VenueID;
        public int ChannelID;
        public int CurrencyNumber;
        public string CurrencySymbol;
        public int RateNameID;
        public int RateNameID2;
        public int RateNameID3;
        public int RateNameID4;
        public string RateName;
        public string RateName2;
        public string RateName3;
        public string RateName4;
        public string IncludedPriceText;
        public string IncludedPriceText2;
        public string IncludedPriceText3;
        public string IncludedPriceText4;
        public List<VenueChannelRatesStruct> Rates;
        public bool SaveComms;
        public float CommissionPerc;

        [Serializable]
        public class ChannelManagerRateInfo
        {
            public int VenueID;
            public int ChannelID;
            public int ChannelPropertyID;
            public string CurrencySymbol;
            public int CurrencyNumber;
            public bool IsPackage;
            public bool IsPackageInclusive;
            public string RateDesc;
            public string RateName;
            public int RateNameID;
        }
    }

    [Serializable]
    public struct VenueChannelInfo
    {
        public SdlChannel mChannel;
        public SdlVenueChannel mVenueChannel;
    }

    [Serializable]
    public struct VenueChannelRatesStruct
    {
        public int RateNameID;
    }

    [Serializable]
    public class SdlChannelVenueSpecial
    {
    }

    [Serializable]
    public class SdlVenue
    {
        public int VenueID;
        public int Rooms;
        public string Name;
        public string Groupname1;
        public string Groupname2;
        public string Groupname3;
        public string PostalAddress;
        public string PostalProv;
        public string PostalCode;
        public string PostalCity;
        public int PostalCountryID;
        public string PhysicalAddress;
        public string PhysicalProv;
        public string PhysicalCode;
        public string PhysicalCity;
        public int PhysicalCountryID;
        public string AdminLastname;
        public string AdminFirstname;
        public string AdminCell;
        public string AdminTell;
        public string AdminFax;
        public string AdminEmail;
        public string Child1Text;
        public string Child2Text;
        public string Child3Text;
        public string TechicalLastname;
        public string TechicalFirstname;
        public string TechicalCell;
        public string TechicalTell;
        public string TechicalFax;
        public string TechicalEmail;
        public decimal CommPerc;
        public decimal CommAmount;
        public decimal CommMontlyAmount;
        public int CommCurrency;
        public int CommAuthorised;
        public ArrayList Location;
        public int VenueType;
        public decimal SinglesFrom;
        public decimal DormsFrom;
        public decimal SharingFrom;
        public int StarGrading;
        public bool UseTax;
        public float TaxPercentage;
        public string Website;
        public string ChildPolicy;
        public int MaxGuests;
        public string WebDescriptionShort;
        public string TermsAndConditions;
        public string Attractions;
        public string EventsAcivities;
        public string LanguagesSpoken;
        public string TimeArrive;
        public string TimeDepart;
        public string Directions;
        public string WebCancellationPolicy;
        public string DistFromAirport;
        public string AirportName;
        public string Longitude;
        public string Latitude;
        public bool EnforceModeOfTravel;
        public bool EnforceBusinessSource;
        public string ProvisionalStatusFontColour;
        public string ProvisionalStatusFillColour;
        public string ConfirmedStatusFontColour;
        public string ConfirmedStatusFillColour;
        public string InHouseStatusFontColour;
        public string InHouseStatusFillColour;
        public string CheckedOutStatusFontColour;
        public string CheckedOutStatusFillColour;
        public string ActiveOutStatusFontColour;
        public string ActiveOutStatusFillColour;
        public ArrayList FacilitiesProvided;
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
        public ArrayList ExtWebsites;
        public bool SetIntCatTaxed;
        public Image LogoImage;
    }

    [Serializable]
    public class SdhRate
    {
        public RateValues[] mRateVals;

        [Serializable]
        public class RateValues
        {
            public int mMonthRateID;
            public int mProductID;
            public int mProductTypeID;
            public int mVenueID;
            public int mMonth;
            public int mYear;
            public int mRateType;
            public int mRateNameID;
            public bool mIsActive;
            public bool mIsPackage;
            public decimal[] mSingle;
            public decimal[] mSharing;
            public decimal[] mExtraAdult;
            public decimal[] mAdult4;
            public decimal[] mAdult5;
            public decimal[] mAdult6;
            public decimal[] mAdult7;
            public decimal[] mAdult8;
            public decimal[] mAdult9p;
            public decimal[] mChild1;
            public decimal[] mChild2;
            public decimal[] mChild3;
            public decimal[] mUnit;
            public decimal[] mAdultpp;
            public decimal[] mChild1pp;
            public decimal[] mChild2pp;
            public decimal[] mChild3pp;
            public int[] mQuantity;
        }
    }

    [Serializable]
    public class SdhRateName
    {
        public int RateNameID;
        public string Name;
        public string Description;
        public bool IsMonthRate;
        public bool IsInternet;
        public bool IsPackage;
        public bool HasChanged;
        public bool IsActive;
        public int VenueID;
        public int ChannelID;
        public bool ConfOnlyRate;
    }

    [Serializable]
    public class SdlProductType
    {
        public int ProductTypeID;
        public int ChannelID;
        public int VenueID;
        public string Type;
        public string Description;
        public bool Levy1Applied;
        public bool Levy2Applied;
        public bool Taxed;
    }

    [Serializable]
    public class SdlProduct
    {
        public int ProductID;
        public int VenueID;
        public int ChannelID;
        public string Code;
        public string Description;
        public bool DisplayOnWeb;
        public int MaxQuantity;
        public string Type;
        public decimal Price;
        public int ProductTypeID;
        public int PMSProductID;
    }

    [Serializable]
    public class RateRule
    {
        public int RateRuleID;
        public int VenueID;
        public int ChannelID;
        public int ProductTypeID;
        public int PublicRateID;
        public int CompanyRateID;
        public DateTime FromDate;
        public DateTime ToDate;
        public SdlDB.RateRuleType Type;
        public string OffsetType;
        public int Value;
        public bool IsActive;
        public bool Updated;
        public Guid Guid;

        [Serializable]
        public class Rule
        {
            public int RateRuleID;
            public int VenueID;
            public int ChannelID;
            public int ProductTypeID;
            public int PublicRateID;
            public int CompanyRateID;
            public int RuleType;
            public int RuleValue;
            public string OffsetType;
            public DateTime FromDate;
            public DateTime ToDate;
            public DateTime DateCreated;
            public bool IsActive;
            public bool Updated;
            public Guid Guid;
        }
    }

    [Serializable]
    public class SdlRoomType
    {
        public int VenueID;
        public int ChannelPropertyID;
        public int ProductTypeID;
        public string ProductTypeName;
        public string ProductTypeDescription;
        public int DisplaySequence;
        public int MaxPax;
        public int MaxPaxChild1;
        public int MaxPaxChild2;
        public int MaxPaxChild3;
        public string ChildPolicy;
        public double FloorSize;
        public bool Smoking;
        public bool AllowRTBLeadTime;
        public bool AllowRTBMaxNights;
        public int BookingLeadTime;
        public decimal DefaultPrice;
        public int MaxDaysNotice;
        public int MaxNights;
        public int MinNights;
        public int TurnoverDays;
        public string BookingComRoomCode;
        public int BookingComRoomTypeID;
        public string BookingComName;
        public string AirBNBName;
        public string AirBNBCategory;
        public List<RoomTypeFacility> Facilities = new List<RoomTypeFacility>();
        public List<RoomTypeBedSetup> BedSetups = new List<RoomTypeBedSetup>();

        [Serializable]
        public class PolicySetup
        {
            public int RateNameID;
            public int ProductTypeID;
        }

        [Serializable]
        public class RoomTypeFacility
        {
            public string Name;
        }

        [Serializable]
        public class RoomTypeBedSetup
        {
            public string BedType;
            public int Quantity;
        }
    }

    /// <summary>
    /// A gallery image of a channel property, or one of the four images (ImageField "Image1".."Image4") of a room type.
    /// </summary>
    [Serializable]
    public class SdlWebImage
    {
        public int VenueID;
        public int ChannelPropertyID;
        public int ProductTypeID;
        public string ImageField;
        public Image Image;
        public int BDCTagID;
        public bool IsMain;
        public bool IsGalleryImage;
    }

    [Serializable]
    public class SdlReservation
    {
        public int ReservationID;
        public int CRSID;
        public int VenueID;
        public int ChannelPropertyID;
        public string WebResNumber;
        public bool IsCancelled;
        public string CancelReasonCode;
    }

    [Serializable]
    public class ChannelProperty
    {
        public int ChannelPropertyID;
        public int VenueID;
        public int ChannelID;
        public string PropertyName;
        public string HotelCode;
        public bool CAPIAuthorised;
        public string Status;
    }

    [Serializable]
    public class BDCPromotion
    {
        public int PromotionID;
        public int VenueID;
        public int ChannelPropertyID;
        public string Name;
        public decimal DiscountPercentage;
        public DateTime FromDate;
        public DateTime ToDate;
        public bool IsActive;
    }

    [Serializable]
    public class BDCOpportunity
    {
        public int OpportunityID;
        public int VenueID;
        public int ChannelPropertyID;
        public string Title;
        public string Status;
    }

    [Serializable]
    public class AirbnbCancelReason
    {
        public string Code;
        public string Text;
    }

    [Serializable]
    public class CancelChannelRes
    {
        public int VenueID;
        public int ChannelPropertyID;
        public string WebResNumber;
        public string ReasonCode;
        public string Message;
    }
}

namespace SPMS2CRS.SdlDB
{
    public enum RateRuleType
    {
        Closed = 1,
        ClosedOnArrival,
        ClosedOnDeparture,
        MaxLengthOfStay,
        MinLengthOfStay,
        MaxAdvance,
        MinAdvance
    }

    [Serializable]
    public class BDCUploadStruct
    {
        public int VenueID;
        public string GeneralFirstname;
        public string GeneralLastname;
        public List<string> PaymentTypes;
        public ChannelProperty ChannelProperty;
    }

    [Serializable]
    public struct PropertyInfoStruct
    {
        public int VenueID;
        public int ChannelPropertyID;
        public string HotelCode;
        public string PropertyName;
    }
}
