/*
 * Serializable data classes for images, users, payment types, reservation statuses and
 * reservations, several of them read from or written to the PmsDatabase tables. The SdlImage
 * constructor and SdlUsers.LoadAll pass stored rows through PmsDatabase.Copy before handing them
 * out. SdhReservation.ResetCRSIDs and SdlCurrencyCodes.GetSymbol work on the tables directly.
 * SdlImage also derives a size-bounded thumbnail from its image each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SdlUtils
{
    [Serializable]
    public class SdlImage
    {
        /// <summary>
        /// Longest side, in pixels, that ImageThumb allows; an image already within it is never
        /// enlarged.
        /// </summary>
        private const int THUMB_SIZE = 150;

        public int ImageID;
        public Image Image;
        public int BDCTagID;
        public bool IsMain;
        public bool IsGalleryImage;

        public SdlImage()
        {
        }

        /// <summary>
        /// Looks up the first stored row with this ID. If no row matches, every field keeps its
        /// default, so ImageID stays 0 rather than taking pImageID.
        /// </summary>
        public SdlImage(int pImageID)
        {
            SdlImage lRow = PmsDatabase.Images.Find(I => I.ImageID == pImageID);
            if (lRow != null)
            {
                // Fields are read from what PmsDatabase.Copy returns for the row, not from the
                // table's own row.
                lRow = PmsDatabase.Copy(lRow);
                ImageID = lRow.ImageID;
                Image = lRow.Image;
                BDCTagID = lRow.BDCTagID;
                IsMain = lRow.IsMain;
                IsGalleryImage = lRow.IsGalleryImage;
            }
        }

        /// <summary>
        /// The image scaled down to fit THUMB_SIZE pixels, keeping its proportions.
        /// </summary>
        public Image ImageThumb
        {
            get
            {
                if (Image == null)
                    return null;

                // Math.Min caps the scale at 1. A 600x400 image gives 150/600 = 0.25, so the
                // thumbnail is 150x100. A 100x80 image gives min(1, 1.5) = 1 and keeps its size.
                double lScale = Math.Min(1.0, (double)THUMB_SIZE / Math.Max(Image.Width, Image.Height));
                // Math.Max(1, ...) keeps each side at least one pixel: 3000x10 scales by 0.05 to
                // 150x0.5, which truncates to 0 and becomes 1. Each read creates a new Bitmap that
                // the caller owns; nothing here keeps or disposes it.
                return new Bitmap(Image, Math.Max(1, (int)(Image.Width * lScale)), Math.Max(1, (int)(Image.Height * lScale)));
            }
        }
    }

    [Serializable]
    public class SdlUser
    {
        public int UserID;
        public string Firstname;
        public string Lastname;
    }

    public static class SdlUsers
    {
        /// <summary>
        /// Returns the whole Users table passed through PmsDatabase.Copy, in table order, with no
        /// filtering.
        /// </summary>
        public static List<SdlUser> LoadAll()
        {
            return PmsDatabase.Copy(PmsDatabase.Users);
        }
    }

    [Serializable]
    public class SdlPaymentType
    {
        public string Name;
        public bool IsActive;
        public bool DispSelection;
    }

    [Serializable]
    public class SdlReservationStatus
    {
        public int ReservationStatusID;
        public Color FontColor;
        public Color FillColor;
    }

    /// <summary>
    /// CRSID starts at -1, the same value ResetCRSIDs puts back. ResNumber starts as an empty
    /// string, so the Contains test there has a string to work on.
    /// </summary>
    public class SdhReservation
    {
        public int ReservationID;
        public string ResNumber = string.Empty;
        public int CRSID = -1;
        public int ChannelPropertyID;
        public string WebResNumber;

        /// <summary>
        /// Marks the reservations whose number holds the filter (all of them for an empty one) as not sent to the CRS.
        /// </summary>
        public static void ResetCRSIDs(string pFilter)
        {
            // Walks the stored rows themselves, so the reset lands in PmsDatabase.Reservations at
            // once. Contains is ordinal and case-sensitive: filter "AB" resets "XAB1" but not
            // "xab1". A null filter throws ArgumentNullException, and a ResNumber set to null
            // throws NullReferenceException.
            foreach (SdhReservation lReservation in PmsDatabase.Reservations)
            {
                if (lReservation.ResNumber.Contains(pFilter))
                    lReservation.CRSID = -1;
            }
        }
    }

    public class SdlInterfaces
    {
        public bool CRSSync;
    }

    public class SdlCurrencyCodes
    {
        /// <summary>
        /// Gives string.Empty, never null, for a currency number that has no entry in
        /// PmsDatabase.Currencies.
        /// </summary>
        public string GetSymbol(int pCurrencyNumber)
        {
            return PmsDatabase.Currencies.TryGetValue(pCurrencyNumber, out string lSymbol) ? lSymbol : string.Empty;
        }
    }

    public class SdlFeePolicies
    {
    }

    public class SdlAttractions
    {
    }

    public class SdlRestaurant
    {
    }
}
