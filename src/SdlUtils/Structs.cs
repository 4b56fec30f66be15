/*
 * Plain data carriers with no behaviour of their own. The four structs are copied by value, so
 * changing a field of one taken from a list or array changes only that copy. Copies of
 * RoomTypeImageStruct still share the same four SdlImage objects. UploadVenueChannelModel is a
 * class and is shared by reference.
 */
using System.Collections.Generic;

namespace SdlUtils.Structs
{
    public struct ComboStruct
    {
        public int ID;
        public string Text;
    }

    public struct RatesSetup
    {
        public string RateName;
        public int PublictRateID;
        public string IncludedPriceText;
    }

    public struct ResponseStruct
    {
        public int ID;
        public bool Result;
        public string MessageText;
        public string CaptionText;
    }

    public struct RoomTypeImageStruct
    {
        public int ProductTypeID;
        public SdlImage Image1;
        public SdlImage Image2;
        public SdlImage Image3;
        public SdlImage Image4;
    }

    public class UploadVenueChannelModel
    {
        public int ChannelID;
        public bool CommDeducted;
        public bool SaveComms;
        public double CommPerc;
        public int CurrencyNumber;
    }
}
