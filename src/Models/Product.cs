/*
 * Maps a product row, taken from a filled DataRow or from the current row of an open
 * SqlDataReader, onto a Product. Both factories run the same four column checks and conversions,
 * so a change to how one column is read has to be made in both.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace ALTALIX.Models
{
    public class Product : General
    {
        public Guid     ProductGuid         { get; set; }
        public String   ProductCode         { get; set; }
        public String   ProductDescription  { get; set; }
        public Boolean  ProductActive       { get; set; }

        //factory method to create object from DataRow
        public static Product FromDataRow(DataRow drRow)
        {
            // A property whose column CheckColumn rejects keeps its default: Guid.Empty, a null
            // string or false.
            Product prod = new Product();

            if (CheckColumn(drRow, "ProductGuid"))
            {
                // The value goes through its string form, so a DBNull GUID becomes an empty string
                // and Guid.Parse throws FormatException.
                prod.ProductGuid = Guid.Parse(drRow["ProductGuid"].ToString());
            }

            if (CheckColumn(drRow, "ProductCode"))
            {
                prod.ProductCode = drRow["ProductCode"].ToString();
            }

            if (CheckColumn(drRow, "ProductDescription"))
            {
                prod.ProductDescription = drRow["ProductDescription"].ToString();
            }

            if (CheckColumn(drRow, "ProductActive"))
            {
                // Convert.ToBoolean on a string accepts only "True" or "False" in any case, which
                // is how a bit column prints; an empty or "1" string throws.
                prod.ProductActive = Convert.ToBoolean(drRow["ProductActive"].ToString());
            }

            return prod;
        }

        //factory method to create object from DataReader
        public static Product FromDataReader(SqlDataReader drRow)
        {
            // Reads only the reader's current row, so the caller must already have called Read;
            // the reader stays open.
            Product prod = new Product();

            if (CheckColumn(drRow, "ProductGuid"))
            {
                prod.ProductGuid = Guid.Parse(drRow["ProductGuid"].ToString());
            }

            if (CheckColumn(drRow, "ProductCode"))
            {
                prod.ProductCode = drRow["ProductCode"].ToString();
            }

            if (CheckColumn(drRow, "ProductDescription"))
            {
                prod.ProductDescription = drRow["ProductDescription"].ToString();
            }

            if (CheckColumn(drRow, "ProductActive"))
            {
                prod.ProductActive = Convert.ToBoolean(drRow["ProductActive"].ToString());
            }
            
            return prod;
        }
    }
}
