/*
 * Shared helpers for the channel-management code. An exception log is appended to a file in the
 * temp folder. A SerializationBinder limits which types a BinaryFormatter may create from CRS
 * bytes. Extension methods turn colours into HTML hex and images into and out of Base64 PNG text.
 * An activity log is kept in PmsDatabase.ActivityLog, and localised strings are looked up by key.
 * A formatter consults the binder once for each type name it meets; the other helpers hold no
 * state beyond their fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using SdlUtils.Enums;

namespace SdlUtils
{
    public static class Utils
    {
        /// <summary>
        /// The name of the chosen value, LogFile or ERROR, is written into each log line.
        /// </summary>
        public enum LogType
        {
            LogFile,
            ERROR
        }

        /// <summary>
        /// Resolved once per process from the user's temp folder. File.AppendAllText creates the
        /// file on the first write and appends to it afterwards.
        /// </summary>
        private static readonly string mLogFileName = Path.Combine(Path.GetTempPath(), "ChannelManagement.log");

        /// <summary>
        /// Writes the exception to the log file; a failure to write is ignored.
        /// </summary>
        public static void WriteLog(Exception pException, LogType pLogType = LogType.LogFile)
        {
            try
            {
                // Each entry holds the local time to the second, the LogType name and the
                // exception's ToString. ToString includes the message and stack trace, so one
                // entry can span several lines.
                File.AppendAllText(mLogFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + pLogType + ": " + pException + Environment.NewLine);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Lets a BinaryFormatter build only the CRS contract types (namespace SPMS2CRS) and the
    /// framework types that they carry, so that bytes downloaded from the CRS make no other object.
    /// </summary>
    public sealed class CRSSerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Only these three assemblies are offered to Type.GetType. Any other assembly name
        /// resolves to no assembly, so the type is not found.
        /// </summary>
        private static readonly Assembly[] mAssemblies = { typeof(object).Assembly, typeof(Bitmap).Assembly, typeof(SPMS2CRS.SdlVenue).Assembly };
        /// <summary>
        /// List&lt;&gt; is the open generic definition, which isAllowed matches through
        /// GetGenericTypeDefinition; List&lt;T&gt; therefore passes only when T passes too. decimal
        /// and string are not primitive types, which is why they are listed here.
        /// </summary>
        private static readonly Type[] mFrameworkTypes = { typeof(string), typeof(decimal), typeof(DateTime), typeof(Guid), typeof(ArrayList), typeof(List<>), typeof(Bitmap) };

        public override Type BindToType(string pAssemblyName, string pTypeName)
        {
            // With throwOnError false, an unknown type or assembly comes back as null, so both
            // unknown and disallowed types end in the SerializationException below.
            Type lType = Type.GetType(pTypeName + ", " + pAssemblyName, A => mAssemblies.FirstOrDefault(K => K.GetName().Name == A.Name), null, false);
            if (lType == null || !isAllowed(lType))
                throw new SerializationException("The CRS sent a type that is not permitted: " + pTypeName);
            return lType;
        }

        /// <summary>
        /// Worked example: List&lt;SPMS2CRS.SdlVenue&gt;[] is an array, so its element
        /// List&lt;SPMS2CRS.SdlVenue&gt; is checked. That is a constructed generic, so List&lt;&gt;
        /// must be listed and SdlVenue's namespace must start with SPMS2CRS, and both hold.
        /// Dictionary&lt;int,string&gt; fails because its definition is not listed, even though int
        /// and string pass.
        /// </summary>
        private static bool isAllowed(Type pType)
        {
            if (pType.IsArray)
                return isAllowed(pType.GetElementType());
            if (pType.IsConstructedGenericType)
                return isAllowed(pType.GetGenericTypeDefinition()) && pType.GetGenericArguments().All(isAllowed);
            // A type with no namespace is tested against an empty string, so it passes only if it
            // is primitive or listed.
            return pType.IsPrimitive || mFrameworkTypes.Contains(pType) || (pType.Namespace ?? "").StartsWith("SPMS2CRS");
        }
    }

    public static class Extensions
    {
        public static string ToHtmlColor(this Color pColor)
        {
            // Alpha is dropped: Color.FromArgb(128, 255, 165, 0) gives "#FFA500".
            return string.Format("#{0:X2}{1:X2}{2:X2}", pColor.R, pColor.G, pColor.B);
        }

        public static string ToBase64String(this Image pImage)
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                // Always encodes as PNG, whatever format the image came from.
                pImage.Save(lStream, ImageFormat.Png);
                return Convert.ToBase64String(lStream.ToArray());
            }
        }

        public static Bitmap Base64StringToBitmap(this string pBase64)
        {
            if (string.IsNullOrEmpty(pBase64))
                return null;

            // Text that is not valid Base64 makes Convert.FromBase64String throw FormatException.
            using (MemoryStream lStream = new MemoryStream(Convert.FromBase64String(pBase64)))
            using (Image lImage = Image.FromStream(lStream))
            {
                // GDI+ needs the source stream for the whole life of an image made by
                // Image.FromStream. The pixels are therefore copied into a new Bitmap before the
                // stream and the image are disposed. The caller owns the returned Bitmap.
                return new Bitmap(lImage);
            }
        }
    }

    public static class SdlActivityLog
    {
        public static void AddActivity(string pText, ActivityCategory pCategory, int pID, int pUserID)
        {
            // Appends straight to PmsDatabase.ActivityLog, stamped with the local time of the
            // call.
            PmsDatabase.ActivityLog.Add(new PmsDatabase.Activity { Text = pText, Category = pCategory, ID = pID, UserID = pUserID, Date = DateTime.Now });
        }
    }

    public static class SdlResources
    {
        private static readonly ResourceManager mResources = new ResourceManager("SdlUtils.Strings", typeof(SdlResources).Assembly);

        public static string getValue(string pKey)
        {
            // A key missing from the resources comes back as the key itself rather than null. The
            // lookup follows the current UI culture.
            return mResources.GetString(pKey) ?? pKey;
        }
    }
}
