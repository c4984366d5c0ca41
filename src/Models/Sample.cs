/*
 * Maps sample rows from SQL Server onto Sample objects and writes samples back. GetSample looks
 * one up by code, Insert adds one and reads back the stored row through an OUTPUT clause, and
 * Delete and UpdateState change a row found by its GUID. Both factories fill the sample's own
 * columns and then build the nested SampleState from the same row, so that row must also carry the
 * state's columns. Insert calls ExecuteReader directly, so the connection it is given must already
 * be open.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace ALTALIX.Models
{
    public class Sample : General
    {
        public Guid         SampleGuid          { get; set; }
        public String       SampleCode          { get; set; }
        public DateTime     SampleDate          { get; set; }
        public String       SampleDescription   { get; set; }
        public SampleState  SampleState         { get; set; }
        public DateTime     SampleCreated       { get; set; }

        //factory method to create the object from a data row
        public static Sample FromDataRow(DataRow drRow)
        {
            // A column that CheckColumn rejects leaves its property at the default, for example
            // DateTime.MinValue for the dates.
            Sample smpSample = new Sample();

            if (CheckColumn(drRow, "SampleGuid"))
            {
                smpSample.SampleGuid = Guid.Parse(drRow["SampleGuid"].ToString());
            }

            if (CheckColumn(drRow, "SampleCode"))
            {
                smpSample.SampleCode = drRow["SampleCode"].ToString();
            }

            if (CheckColumn(drRow, "SampleDate"))
            {
                // The date is parsed from its string form under the current culture; a DBNull
                // value becomes an empty string and throws FormatException.
                smpSample.SampleDate = Convert.ToDateTime(drRow["SampleDate"].ToString());
            }

            if (CheckColumn(drRow, "SampleDescription"))
            {
                smpSample.SampleDescription = drRow["SampleDescription"].ToString();
            }
            
            if (CheckColumn(drRow, "SampleCreated"))
            {
                smpSample.SampleCreated = Convert.ToDateTime(drRow["SampleCreated"].ToString());
            }

            // The state is read from this same row rather than by a separate query; GetSample's
            // join supplies SampleStateDescription for it.
            smpSample.SampleState = SampleState.FromDataRow(drRow);

            return smpSample;
        }

        //factory method to create the object from a data reader
        public static Sample FromDataReader(SqlDataReader sdrRow)
        {
            // Reads only the current row; the caller must already have advanced the reader with
            // Read.
            Sample smpSample = new Sample();

            if (CheckColumn(sdrRow, "SampleGuid"))
            {
                smpSample.SampleGuid = Guid.Parse(sdrRow["SampleGuid"].ToString());
            }

            if (CheckColumn(sdrRow, "SampleCode"))
            {
                smpSample.SampleCode = sdrRow["SampleCode"].ToString();
            }

            if (CheckColumn(sdrRow, "SampleDate"))
            {
                smpSample.SampleDate = Convert.ToDateTime(sdrRow["SampleDate"].ToString());
            }

            if (CheckColumn(sdrRow, "SampleDescription"))
            {
                smpSample.SampleDescription = sdrRow["SampleDescription"].ToString();
            }

            if (CheckColumn(sdrRow, "SampleCreated"))
            {
                smpSample.SampleCreated = Convert.ToDateTime(sdrRow["SampleCreated"].ToString());
            }

            smpSample.SampleState = SampleState.FromDataReader(sdrRow);

            return smpSample;
        }

        //get the sample object from the database
        public static Sample GetSample(SqlConnection scConnection, String strSampleCode)
        {
            Sample smpSample = null;

            // The inner join drops any sample whose SampleStateID has no matching SampleState row,
            // so such a sample comes back as not found.
            String strSQL = "SELECT s.*, ss.SampleStateDescription FROM [Sample] s INNER JOIN [SampleState] ss ON ss.SampleStateID = s.SampleStateID WHERE s.SampleCode = @SampleCode;";
            DataTable dtSearch = GetDataTable(scConnection, strSQL, new SqlParameter("@SampleCode", strSampleCode));

            // Returns null when no row matches; if several rows share the code, only the first row
            // returned is used.
            if (dtSearch.Rows.Count > 0)
            {
                smpSample = FromDataRow(dtSearch.Rows[0]);
            }

            return smpSample;
        }

        //insert new sample
        public static Sample Insert(SqlConnection scConnection, String strSampleCode, String strSampleDescription, Guid gSampleStateID)
        {
            Sample smpSample = null;

            // SampleGuid is not supplied, so it comes from the table itself, and SampleDate and
            // SampleCreated both take the server's CURRENT_TIMESTAMP; OUTPUT hands these
            // server-set values back in the reader. The output carries SampleStateID but not
            // SampleStateDescription, so the nested state gets no description from this row.
            String strSQL = "INSERT INTO [Sample] ([SampleCode],[SampleDate],[SampleDescription],[SampleStateID],[SampleCreated]) OUTPUT Inserted.SampleGuid, Inserted.SampleCode, Inserted.SampleDate, Inserted.SampleDescription, Inserted.SampleStateID, Inserted.SampleCreated VALUES (@SampleCode, CURRENT_TIMESTAMP, @SampleDescription, @SampleStateID, CURRENT_TIMESTAMP);";
            using (SqlCommand sqcCommand = new SqlCommand(strSQL, scConnection))
            {
                sqcCommand.Parameters.Add("@SampleCode", SqlDbType.BigInt).Value            = strSampleCode;
                sqcCommand.Parameters.Add("@SampleDescription", SqlDbType.NVarChar).Value   = strSampleDescription;
                sqcCommand.Parameters.Add("@SampleStateID", SqlDbType.UniqueIdentifier).Value = gSampleStateID;

                using (SqlDataReader sdrReader = sqcCommand.ExecuteReader())
                {
                    try
                    {
                        // One inserted row yields one output row; if none can be read the method
                        // returns null.
                        if (sdrReader.HasRows && sdrReader.Read())
                        {
                            smpSample = FromDataReader(sdrReader);
                        }
                    }
                    finally
                    {
                        sdrReader.Close();
                    }
                }
            }

            return smpSample;
        }

        public static int Delete(SqlConnection scConnection, Guid gSampleGuid)
        {
            String strSQL = "DELETE FROM [Sample] WHERE [SampleGuid] = @SampleGuid;";

            // Rows are matched by GUID, so a GUID that is not stored changes nothing.
            return Query(scConnection, strSQL, new SqlParameter("@SampleGuid", gSampleGuid));
        }

        //update sample state
        public static int UpdateState(SqlConnection scConnection, Guid gSampleGuid, Guid gStateID)
        {
            String strSQL = "UPDATE [Sample] SET [SampleStateID] = @SampleStateID WHERE [SampleGuid] = @SampleGuid;";

            // Only the state reference changes; code, dates and description stay as they were.
            return Query(scConnection, strSQL, new SqlParameter("@SampleStateID", gStateID), new SqlParameter("@SampleGuid", gSampleGuid));
        }
    }
}
