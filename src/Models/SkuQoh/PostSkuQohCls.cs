/*
 * Answers a stock query for one location. MainPostSkuQohDate gets the location's connection
 * through CommanMethod and checks that the code exists in posmain. It then runs two generated SQL
 * statements over the caller's SKU codes. The first returns each SKU's quantity on hand and the
 * latest time among six transaction sources; the second returns the remaining codes as
 * missingskus. Status 100 marks success, 103 a lookup, build or read failure, and 102 any other
 * error inside the outer try. AuditFenmedorQohApi records a request and its reply, and its error
 * log reuses the applicationPath set by an earlier MainPostSkuQohDate call on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data.SqlClient;
using System.Data;

namespace BrateVex.Models.SkuQoh
{
    public class PostSkuQohCls
    {
        private string BusinessDt = string.Empty;
        /// <summary>
        /// Set at the start of each MainPostSkuQohDate call and passed to every GetErrorMessage
        /// call. It stays empty until that method has run on this instance.
        /// </summary>
        private string applicationPath = string.Empty;

        /// <summary>
        /// Errors inside the try blocks become a status code in the returned object. The connection
        /// lookup and the reads of list.LocationCode before the outer try are not covered by it.
        /// </summary>
        public RespSkuList MainPostSkuQohDate(SkuIdQohClsprop list)
        {
            RespSkuList resplist = new RespSkuList();
            CommanMethod Common = new CommanMethod();
            applicationPath = AppDomain.CurrentDomain.BaseDirectory;
            invalidgetorders log = new invalidgetorders();
            // Common.Conn is used as the connection string only when this returns true; a false
            // result skips all SQL and answers 103.
            if (Common.GetConnectionString(list.LocationCode, log))
            {
                try
                {
                    // The code is passed through SqlText before it is placed between the quotes. A
                    // null or empty result counts as not found, so a posmain row with a blank
                    // Locationcode is treated as missing too.
                    string lcode = BusinessLogic.GetSqlData(" select Locationcode from posmain (nolock)  where Locationcode='" + SqlText(list.LocationCode) + "'", Common.Conn);
                    if (string.IsNullOrEmpty(lcode))
                    {
                        // On this path no SQL beyond the posmain lookup runs, and SkuLists and
                        // missingskus keep whatever RespSkuList gave them.
                        resplist.Status = 103;
                        lcode = list.LocationCode;
                        resplist.Message = "LocCode Not Found";
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        StringBuilder sb1 = new StringBuilder();
                        // This connection is opened while the SQL text is built, then closed and
                        // reopened before the queries run. The using disposes it on every path.
                        using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(Common.Conn))
                        {
                            try
                            {
                                if (con.State == ConnectionState.Closed)
                                { con.Open(); }
                                StringBuilder sk1 = new StringBuilder();
                                // Builds an inline row set of the requested codes, with one SELECT
                                // per entry joined by Union all. For example, ids 101 and 205
                                // produce " select '101' as SkuCode  Union all  select '205' as
                                // SkuCode  Union all ", trimmed just below. Duplicate ids give
                                // duplicate rows, which the final group by SKU.SkuCode folds into
                                // one.
                                foreach (var ss in list.SkuIdList)
                                {
                                    sk1.Append(" select '" + SqlText(Convert.ToString(ss.skuid)) + "' as SkuCode ");
                                    sk1.Append(" Union all ");
                                }
                                // Removes the trailing "Union all " (ten characters; the space before
                                // it stays). With an empty SkuIdList the builder is empty, Remove
                                // throws, and the catch below reports status 103.
                                sk1.Remove(sk1.Length - 10, 10);
                                // For every SkuMaster row, six branches each take the latest
                                // header time (GrnTime, WOTime, TITime, GONTime, StockTime,
                                // TOTime) through the matching tran and link tables. Left joins
                                // keep SKUs with no transactions, whose TranTime is null. The
                                // middle grouping keeps the latest time per SkuCode and Qoh. For
                                // example, a SKU with one GRN and one later transfer-out reports
                                // the transfer-out time.
                                sb.Append(" select SKU.SkuCode,Max(B.qohlastupdatedtimestamp) as qohlastupdatedtimestamp ,Max(B.qoh) as qoh from (" + sk1.ToString() + " ) as SKU left outer join   ");
                                sb.Append(" (select skucode,Max(TranTime) as qohlastupdatedtimestamp,qoh from (");
                                sb.Append(" select  A.Skucode,Max(GML.GrnTime) as TranTime,A.Qoh  from SkuMaster A(nolock)");
                                sb.Append(" left outer join  grntran GT (nolock) on GT.skucode=A.skucode");
                                sb.Append(" left outer join  grnMastLink  GML(nolock)  on   GT.grnno=GML.GrnNO group by A.SkuCode,A.Qoh");
                                sb.Append(" Union all");
                                sb.Append(" select  A.Skucode,Max(GML.WOTime) as TranTime,A.Qoh  from SkuMaster A(nolock)");
                                sb.Append(" left outer join  WriteoffTran GT (nolock) on GT.skucode=A.skucode");
                                sb.Append(" left outer join  WriteOffMastLink  GML(nolock)  on   GT.WriteOffNo=GML.WriteOffNo group by A.SkuCode,A.Qoh");
                                sb.Append(" Union all");
                                sb.Append(" select  A.Skucode,Max(GML.TITime) as TranTime,A.Qoh  from SkuMaster A(nolock)");
                                sb.Append(" left outer join  LoctrinTran GT (nolock) on GT.skucode=A.skucode");
                                sb.Append(" left outer join  LocTrInmastLink  GML(nolock)  on   GT.TranInNo=GML.TranInNo group by A.SkuCode,A.Qoh");
                                sb.Append(" Union all");
                                sb.Append(" select  A.Skucode,Max(GML.GONTime) as TranTime,A.Qoh  from SkuMaster A(nolock) ");
                                sb.Append(" left outer join  GONTran GT (nolock) on GT.skucode=A.skucode");
                                sb.Append(" left outer join  GONMastLink  GML(nolock)  on   GT.GonNo=GML.GonNO group by A.SkuCode,A.Qoh");
                                sb.Append(" Union all");
                                sb.Append(" select  A.Skucode,Max(GML.StockTime) as TranTime,A.Qoh  from SkuMaster A(nolock) ");
                                sb.Append(" left outer join  CurrentDayStock GT (nolock) on GT.skucode=A.skucode");
                                // Unlike the other branches, this link table joins on SkuCode
                                // straight from SkuMaster, not through the tran table's number.
                                sb.Append(" left outer join  CurrentDayStockLink  GML(nolock)  on   A.SkuCode=GML.SkuCode group by A.SkuCode,A.Qoh");
                                sb.Append(" Union all");
                                sb.Append(" select  A.Skucode,(Max(GML.TOTime)) as TranTime,A.Qoh from SkuMaster A(nolock)");
                                sb.Append(" left outer join  LocTrOutTran GT (nolock)  on GT.skucode=A.skucode");
                                sb.Append(" left outer join LocTrOutmastLink  GML(nolock)  on   GT.TranOutNo=GML.TranOutNo");
                                // The having clause keeps only codes with both a time and a
                                // quantity. A code missing from SkuMaster, or present with no
                                // transaction in any source, fails this test.
                                sb.Append(" group by A.SkuCode,A.Qoh ) as A group by A.SkuCode,A.Qoh)  as B on B.Skucode=SKU.SkuCode group by SKU.SkuCode" +
                                    " having  Max(B.qohlastupdatedtimestamp) is not null and Max(B.qoh) is not null  ");

                                // The same statement as sb with the having condition negated. The
                                // two conditions are complements, so each requested code satisfies
                                // exactly one of them.
                                sb1.Append(" select SKU.SkuCode,Max(B.qohlastupdatedtimestamp) as qohlastupdatedtimestamp ,Max(B.qoh) as qoh from (" + sk1.ToString() + " ) as SKU left outer join");
                                sb1.Append(" (select skucode,Max(TranTime) as qohlastupdatedtimestamp,qoh from (");
                                sb1.Append(" select  A.Skucode,Max(GML.GrnTime) as TranTime,A.Qoh  from SkuMaster A(nolock)");
                                sb1.Append(" left outer join  grntran GT (nolock) on GT.skucode=A.skucode");
                                sb1.Append(" left outer join  grnMastLink  GML(nolock)  on   GT.grnno=GML.GrnNO group by A.SkuCode,A.Qoh");
                                sb1.Append(" Union all");
                                sb1.Append(" select  A.Skucode,Max(GML.WOTime) as TranTime,A.Qoh  from SkuMaster A(nolock)");
                                sb1.Append(" left outer join  WriteoffTran GT (nolock) on GT.skucode=A.skucode");
                                sb1.Append(" left outer join  WriteOffMastLink  GML(nolock)  on   GT.WriteOffNo=GML.WriteOffNo group by A.SkuCode,A.Qoh");
                                sb1.Append(" Union all");
                                sb1.Append(" select  A.Skucode,Max(GML.TITime) as TranTime,A.Qoh  from SkuMaster A(nolock)");
                                sb1.Append(" left outer join  LoctrinTran GT (nolock) on GT.skucode=A.skucode");
                                sb1.Append(" left outer join  LocTrInmastLink  GML(nolock)  on   GT.TranInNo=GML.TranInNo group by A.SkuCode,A.Qoh");
                                sb1.Append(" Union all");
                                sb1.Append(" select  A.Skucode,Max(GML.GONTime) as TranTime,A.Qoh  from SkuMaster A(nolock) ");
                                sb1.Append(" left outer join  GONTran GT (nolock) on GT.skucode=A.skucode");
                                sb1.Append(" left outer join  GONMastLink  GML(nolock)  on   GT.GonNo=GML.GonNO group by A.SkuCode,A.Qoh");
                                sb1.Append(" Union all");
                                sb1.Append(" select  A.Skucode,Max(GML.StockTime) as TranTime,A.Qoh  from SkuMaster A(nolock) ");
                                sb1.Append(" left outer join  CurrentDayStock GT (nolock) on GT.skucode=A.skucode");
                                sb1.Append(" left outer join  CurrentDayStockLink  GML(nolock)  on   A.SkuCode=GML.SkuCode group by A.SkuCode,A.Qoh");
                                sb1.Append(" Union all");
                                sb1.Append(" select  A.Skucode,(Max(GML.TOTime)) as TranTime,A.Qoh from SkuMaster A(nolock)");
                                sb1.Append(" left outer join  LocTrOutTran GT (nolock)  on GT.skucode=A.skucode");
                                sb1.Append(" left outer join LocTrOutmastLink  GML(nolock)  on   GT.TranOutNo=GML.TranOutNo");
                                sb1.Append(" group by A.SkuCode,A.Qoh ) as A group by A.SkuCode,A.Qoh)  as B on B.Skucode=SKU.SkuCode group by SKU.SkuCode" +
                                    " having  Max(B.qohlastupdatedtimestamp) is  null or Max(B.qoh) is  null  ");
                            }
                            catch (Exception Ex)
                            {
                                // Reached, for example, when SkuIdList is empty (Remove) or null
                                // (foreach). Clearing sb sends control to the else below, which
                                // keeps status 103 but replaces this message with the "No Data"
                                // one.
                                BusinessLogic.GetErrorMessage(Ex.Message, "Last SQL:" + sb.ToString(), applicationPath, list.LocationCode + "_PostAllPickingSyncToCloudResponceErrorLog");
                                sb.Length = 0;
                                resplist.Status = 103;
                                resplist.Message = "Error In MainPostSkuQohDate Data...!!! ";
                            }
                            // sb is non-empty only when building succeeded, because the catch
                            // above empties it.
                            if (sb.Length > 0)
                            {
                                try
                                {
                                    // The connection opened for the build is still open at this
                                    // point, so it is closed and opened again.
                                    if (con.State == ConnectionState.Open)
                                    { con.Close(); }
                                    con.Open();
                                    try
                                    {
                                        // Both commands share the open connection. Each adapter
                                        // leaves it open after Fill because it was already open.
                                        SqlCommand cmd1 = new SqlCommand(sb.ToString(), con);
                                        SqlCommand cmd2 = new SqlCommand(sb1.ToString(), con);
                                        SqlDataAdapter da = new SqlDataAdapter(cmd1);
                                        SqlDataAdapter da1 = new SqlDataAdapter(cmd2);
                                        DataSet ds1 = new DataSet();
                                        DataSet ds2 = new DataSet();
                                        da.Fill(ds1);
                                        da1.Fill(ds2);
                                        // Each found row becomes a SkuList entry. skucode must
                                        // parse as an int, and the time is written as yyyy-MM-dd
                                        // HH:mm:ss. A non-numeric code throws into the catch
                                        // below: the status becomes 103, but entries already added
                                        // stay in SkuLists.
                                        foreach (DataRow dr in ds1.Tables[0].Rows)
                                        {
                                            SkuList skuobj = new SkuList();
                                            skuobj.skucode = Convert.ToInt32(dr["skucode"].ToString());
                                            skuobj.qoh = Convert.ToDecimal(dr["qoh"].ToString());
                                            skuobj.qohlastupdatedtimestamp = Convert.ToDateTime(dr["qohlastupdatedtimestamp"]).ToString("yyyy-MM-dd HH:mm:ss");
                                            resplist.SkuLists.Add(skuobj);
                                        }
                                        // Codes that fail the first query's test, including codes
                                        // never in SkuMaster, go to missingskus with only their
                                        // code. These must also parse as an int.
                                        foreach (DataRow dr1 in ds2.Tables[0].Rows)
                                        {
                                            MissingSku missingobj = new MissingSku();
                                            missingobj.skucode = Convert.ToInt32(dr1["skucode"].ToString());
                                            resplist.missingskus.Add(missingobj);
                                        }
                                        sb.Length = 0;
                                        // Status 100 is set only after both result sets have been
                                        // converted, so it means every row was taken.
                                        resplist.Status = 100;
                                        resplist.Message = "success";
                                        resplist.LocationCode = list.LocationCode;
                                    }
                                    catch (Exception Ex)
                                    {
                                        // Handles a query or conversion failure. The SQL text is
                                        // logged before it is cleared, and the status becomes 103.
                                        BusinessLogic.GetErrorMessage(Ex.Message, "Last SQL:" + sb.ToString(), applicationPath, list.LocationCode + "_PostAllPickingSyncToCloudResponceErrorLog");
                                        sb.Length = 0;
                                        resplist.Status = 103;
                                        resplist.Message = "Error In MainPostSkuQohDate Data...!!! ";
                                    }
                                    finally
                                    {
                                        // Closes the connection whether the queries succeeded or
                                        // failed; the using then disposes it.
                                        if (con.State == ConnectionState.Open)
                                        {
                                            con.Close();
                                        }
                                    }
                                }
                                catch (Exception Ex)
                                {
                                    // Catches failures outside the inner try, such as the
                                    // close-and-reopen step, and logs them under the
                                    // _PostSkuQohErrorLog name.
                                    BusinessLogic.GetErrorMessage("Inner MainPostSkuQohDate: " + Ex.Message, "Qry:" + sb.ToString(), applicationPath, list.LocationCode + "_PostSkuQohErrorLog");
                                    resplist.Status = 103;
                                    resplist.Message = "Error In API Fetching Data...!!!";
                                }
                            }
                            else
                            {
                                // Reached only after the build catch has cleared sb.
                                BusinessLogic.GetErrorMessage("No data found...", "", applicationPath, list.LocationCode + "_PostSkuQohErrorLog");
                                resplist.Status = 103;
                                resplist.Message = "API:There is No Data ...!!!";
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Catches any other failure inside the outer try, such as one from GetSqlData.
                    // Status 102 leaves Message as it was.
                    BusinessLogic.GetErrorMessage("Error Posting Data in MainPostSkuQohDate:", Ex.Message, applicationPath, list.LocationCode + "_PostSkuQohErrorLog");
                    resplist.Status = 102;
                }
            }
            else
            {
                resplist.Status = 103;
                resplist.Message = "LocCode not Found";
            }

            // Every branch above sets Status before reaching here. LocationCode is filled only on
            // success.
            return resplist;
        }

        /// <summary>
        /// Writes one audit row per call from the request, its reply and a date string. The
        /// positional VALUES list relies on the table's column order: location, SKU count, date,
        /// server time, status, message. Any error, such as a null SkuIdList or resplist, is logged
        /// and swallowed, and resplist is never modified.
        /// </summary>
        public void AuditFenmedorQohApi(SkuIdQohClsprop LocCodeSkuCode, string Conn,RespSkuList resplist,string Date)
        {
            System.Data.SqlClient.SqlCommand cmd;
            try
            {
                string Query = string.Empty;
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Conn))
                {
                    Query = "INSERT INTO FenmedorQohApiAudit VALUES (@LocationCode, @SkuCount, @Date, GETDATE(), @Status, @Message)";
                    cmd = new SqlCommand(Query, conn);
                    // Null location and date are sent as empty strings, because AddWithValue with
                    // a null value leaves the parameter without a value and the command would
                    // fail.
                    cmd.Parameters.AddWithValue("@LocationCode", LocCodeSkuCode.LocationCode ?? string.Empty);
                    // Counts the requested SKUs, not the ones found.
                    cmd.Parameters.AddWithValue("@SkuCount", LocCodeSkuCode.SkuIdList.Count);
                    cmd.Parameters.AddWithValue("@Date", Date ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Status", resplist.Status);
                    // A reply without a Message (status 102) is audited with an empty one.
                    cmd.Parameters.AddWithValue("@Message", resplist.Message ?? string.Empty);
                    // Opened only after the command is fully built; the using closes the
                    // connection even if the insert throws.
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception Ex)
            {
                // Logged only, so the exception never reaches the caller.
                BusinessLogic.GetErrorMessage("Error Posting Data in FenmedorQohAudit:", Ex.Message, applicationPath, LocCodeSkuCode.LocationCode + "_PostSkuQohErrorLog");
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays one literal inside the quotes around it:
        /// ab'c becomes ab''c. A null value returns null, which string concatenation then inserts
        /// as nothing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
