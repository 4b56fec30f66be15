/*
 * Defines PMS product, product type and tax records, with lookups over them. Products come from
 * SdlCache's cached list, while product types and taxes are read from PmsDatabase on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    [Serializable]
    public class SdhProduct
    {
        public int ProductID;
        public int ProductTypeID;
        public bool IsActive;
        public bool IsHidden;
        public string Name;
        public string Description;
        public double Price;
    }

    public static class SdhProducts
    {
        public static SdhProduct GetProduct(int pProductID)
        {
            return SdlCache.Products.Find(P => P.ProductID == pProductID);
        }

        public static string GetProductDescription(int pProductID)
        {
            // Returns an empty string, not null, for an unknown product or one without a
            // description.
            return GetProduct(pProductID)?.Description ?? string.Empty;
        }
    }

    [Serializable]
    public class SdhProductType
    {
        public int ProductTypeID;
        public string Name;
        public string Description;
        public int MaxPax;
        public bool IsActive;
        public ProductTypeTypes ProductTypeType;
        public bool Is24Hours;
    }

    public static class SdhProductTypes
    {
        public static SdhProductType getProductType(int pProductTypeID)
        {
            // Reads PmsDatabase on each call rather than SdlCache.ProductTypes, so the result does
            // not depend on the cache being cleared.
            return PmsDatabase.Copy(PmsDatabase.ProductTypes).Find(P => P.ProductTypeID == pProductTypeID);
        }
    }

    [Serializable]
    public class SdlTaxInfo
    {
        public int TaxID;
        public double mPercentage;
        public List<int> ProductTypeIDs = new List<int>();
    }

    public static class SdhTaxes
    {
        public static List<int> GetTaxIDs(int pProductTypeID)
        {
            // Returns every tax whose ProductTypeIDs holds the type, in table order, or an empty
            // list when none does.
            return PmsDatabase.Taxes.Where(T => T.ProductTypeIDs.Contains(pProductTypeID)).Select(T => T.TaxID).ToList();
        }
    }
}
