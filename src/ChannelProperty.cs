/*
 * Moves a channel property's content between the PMS and the CRS: gallery images, the property
 * itself, and its room types with their images. Each call goes to SdlCache.PMS2WEB, with payloads
 * packed by toBytes and read back by fromBytes. Downloads return an empty list or null when the
 * service reports failure, and uploads pass on its bool and message. Gallery images are keyed by
 * channel property. Room type images are keyed by product type and an ImageField slot name, which
 * Rooms uses to group them back into four slots.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SdlUtils;
using SdlUtils.Structs;
using SPMS2CRS;

namespace ChannelManagement
{
    /// <summary>
    /// Loads and uploads a channel property's content at the CRS: the property, its gallery and its room types.
    /// </summary>
    public class ChannelProperty
    {
        public static List<SdlImage> LoadGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            byte[] lData;
            // A failed download yields an empty list, the same result as a property with no
            // images.
            if (!SdlCache.PMS2WEB.DownloadGalleryImages(pVenueID, pChannelPropertyID, out lData))
                return new List<SdlImage>();

            // VenueID, ChannelPropertyID and ProductTypeID of each web image are dropped, and
            // IsGalleryImage is set on every result.
            return fromBytes<List<SdlWebImage>>(lData)
                .Select(I => new SdlImage { Image = I.Image, BDCTagID = I.BDCTagID, IsMain = I.IsMain, IsGalleryImage = true }).ToList();
        }

        public static bool DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            return SdlCache.PMS2WEB.DeleteGalleryImages(pVenueID, pChannelPropertyID);
        }

        public static bool UploadGalleryImage(SdlImage pImage, int pVenueID, int pChannelPropertyID)
        {
            // Sets the channel property and IsGalleryImage but no ProductTypeID or ImageField,
            // which is what sets these records apart from the ones UploadRoomTypeImage builds.
            return SdlCache.PMS2WEB.UploadWebImageInfo(toBytes(new SdlWebImage
            {
                VenueID = pVenueID,
                ChannelPropertyID = pChannelPropertyID,
                Image = pImage.Image,
                BDCTagID = pImage.BDCTagID,
                IsMain = pImage.IsMain,
                IsGalleryImage = true
            }));
        }

        public static Classes.ChannelProperty LoadChannelProperty(int pChannelPropertyID)
        {
            byte[] lData;
            if (!SdlCache.PMS2WEB.DownloadChannelProperty(pChannelPropertyID, out lData))
                return null;

            return Classes.ChannelProperty.Map(fromBytes<SPMS2CRS.ChannelProperty>(lData));
        }

        /// <summary>
        /// Sends the property with its contact and payment types (null keeps those the CRS holds), then reads back what the CRS holds.
        /// </summary>
        public static bool UploadChannelVenueInfo(ref Classes.ChannelProperty pChannelProperty, string pFirstname, string pLastname, List<string> pPaymentTypes, int pActiveUserID, out string pMessage)
        {
            // The property is mapped to the CRS type here, so a field left out of
            // Classes.ChannelProperty.Map is not sent.
            SPMS2CRS.SdlDB.BDCUploadStruct lUpload = new SPMS2CRS.SdlDB.BDCUploadStruct
            {
                VenueID = pChannelProperty.VenueID,
                GeneralFirstname = pFirstname,
                GeneralLastname = pLastname,
                PaymentTypes = pPaymentTypes,
                ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
            };

            if (!SdlCache.PMS2WEB.UploadBookingComRoomTypeInfoNew(toBytes(lUpload), out pMessage))
                return false;

            // The ref parameter is replaced with the CRS's copy, so the caller sees the fields the
            // CRS holds; if that reload fails, the object that was sent is kept.
            pChannelProperty = LoadChannelProperty(pChannelProperty.ChannelPropertyID) ?? pChannelProperty;
            // Logged after the reload, so when the reload succeeds the recorded name is the one
            // the CRS holds.
            SdlActivityLog.AddActivity("User successfully uploaded channel property " + pChannelProperty.PropertyName, SdlUtils.Enums.ActivityCategory.Control, pChannelProperty.ChannelPropertyID, pActiveUserID);
            return true;
        }

        /// <summary>
        /// Uploads the room type with the PMS description of its product type, and the images given for it (ProductTypeID 0: none).
        /// </summary>
        public static bool UploadRoomTypeInfo(Classes.WebRoomType pRoomType, RoomTypeImageStruct pImages, out string pError)
        {
            SdlRoomType lRoomType = Classes.WebRoomType.Map(pRoomType);
            // A product type ID with no PMS product type leaves the description null instead of
            // throwing.
            lRoomType.ProductTypeDescription = SdhProductTypes.getProductType(pRoomType.ProductTypeID)?.Description;

            // The room type must be stored before any image is sent; if it fails, no image goes.
            if (!SdlCache.PMS2WEB.UploadRoomTypeInfo(toBytes(lRoomType), out pError))
                return false;

            // Images go under pImages.ProductTypeID, not the room type's own ID, and a value of 0
            // or below sends none.
            if (pImages.ProductTypeID > 0)
            {
                SdlImage[] lImages = { pImages.Image1, pImages.Image2, pImages.Image3, pImages.Image4 };
                for (int i = 0; i < lImages.Length; i++)
                {
                    // Null slots are skipped, and the slot index gives the field name, so index 2
                    // uploads as Image3.
                    if (lImages[i] != null && !UploadRoomTypeImage(lImages[i], pRoomType.VenueID, pImages.ProductTypeID, "Image" + (i + 1)))
                    {
                        // Stops at the first failed image: images sent before it stay at the CRS,
                        // and pError names the slot number, for example 3 for Image3.
                        pError = "Could not upload room type image " + (i + 1);
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool UploadRoomTypeImage(SdlImage pImage, int pVenueID, int pProductTypeID, string pImageField)
        {
            // ImageField is the slot name that Rooms.GetRoomTypeImages matches to fill Image1 to
            // Image4.
            return SdlCache.PMS2WEB.UploadWebImageInfo(toBytes(new SdlWebImage
            {
                VenueID = pVenueID,
                ProductTypeID = pProductTypeID,
                ImageField = pImageField,
                Image = pImage.Image,
                BDCTagID = pImage.BDCTagID,
                IsMain = pImage.IsMain
            }));
        }

        public static bool RemoveRoomTypeFromProperty(int pChannelPropertyID, int pProductTypeID, out string pError)
        {
            return SdlCache.PMS2WEB.DeleteRoomType(pChannelPropertyID, pProductTypeID, out pError);
        }

        /// <summary>
        /// Internal, so SRSInterface can pack reservations the same way; the object graph must be
        /// serializable, or Serialize throws SerializationException.
        /// </summary>
        internal static byte[] toBytes(object pData)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, pData);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Deserializes through CRSSerializationBinder, and the cast throws InvalidCastException if
        /// the bytes hold a type other than T.
        /// </summary>
        internal static T fromBytes<T>(byte[] pData)
        {
            using (MemoryStream ms = new MemoryStream(pData))
            {
                BinaryFormatter bf = new BinaryFormatter { Binder = new CRSSerializationBinder() };
                return (T)bf.Deserialize(ms);
            }
        }
    }

    public static class Rooms
    {
        /// <summary>
        /// The four images of each room type of the active venue, as the CRS holds them.
        /// </summary>
        public static List<RoomTypeImageStruct> GetRoomTypeImages()
        {
            byte[] lData;
            // Uses the cached active venue rather than a parameter; a failed download gives an
            // empty list.
            if (!SdlCache.PMS2WEB.DownloadRoomTypeImages(SdlCache.ActiveVenue.VenueID, out lData))
                return new List<RoomTypeImageStruct>();

            // Builds one struct per product type that has images; a slot with no image of that
            // field name stays null.
            return ChannelProperty.fromBytes<List<SdlWebImage>>(lData).GroupBy(I => I.ProductTypeID).Select(G => new RoomTypeImageStruct
            {
                ProductTypeID = G.Key,
                Image1 = roomTypeImage(G, "Image1"),
                Image2 = roomTypeImage(G, "Image2"),
                Image3 = roomTypeImage(G, "Image3"),
                Image4 = roomTypeImage(G, "Image4")
            }).ToList();
        }

        public static List<SdlRoomType> GetRoomTypesFromWeb(int pVenueID)
        {
            byte[] lData;
            if (!SdlCache.PMS2WEB.DownloadRoomTypes(pVenueID, out lData))
                return new List<SdlRoomType>();

            return ChannelProperty.fromBytes<List<SdlRoomType>>(lData);
        }

        public static List<Classes.WebRoomType> GetWebRoomTypes(int pVenueID)
        {
            // Each CRS room type goes through WebRoomType.Map, which needs non-null Facilities and
            // BedSetups.
            return GetRoomTypesFromWeb(pVenueID).Select(Classes.WebRoomType.Map).ToList();
        }

        private static SdlImage roomTypeImage(IEnumerable<SdlWebImage> pImages, string pImageField)
        {
            // If two images share a field name, the first in download order wins.
            SdlWebImage lImage = pImages.FirstOrDefault(I => I.ImageField == pImageField);
            return lImage == null ? null : new SdlImage { Image = lImage.Image, BDCTagID = lImage.BDCTagID, IsMain = lImage.IsMain };
        }
    }
}
