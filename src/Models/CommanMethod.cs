/*
 * Resolves a per-location database connection string from a central connection table, then uses it
 * to authenticate a user against that location's database. The class also reads configuration
 * values and records device usage. GetConnectionString must succeed first: it stores the chosen
 * string in Conn, which CheckUserSecurity reads from a fresh instance and hands to the SqlClass
 * helpers and to GetIniSetting. CheckUserSecurity runs a fixed order of checks: unknown user,
 * inactive user, active lock, first-time login, too many attempts, then the password. It writes
 * one AuditWeb row for the request and another for the outcome. Most failures are logged and
 * returned as status and message values rather than thrown.
 */
using System;
using System.Linq;
using System.Web.Http;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Configuration;
namespace BrateVex.Models
{
    /// <summary>
    /// CommanMethod Ado code Here..!!
    /// </summary>
    public class CommanMethod
    {
        #region CreateProperty
        /// <summary>
        /// Holds the connection string chosen by GetConnectionString. It stays null until that
        /// method succeeds on this same instance.
        /// </summary>
        public string Conn { get; set; }
        #endregion

        #region GetConnectionString
        /// <summary>
        /// Looks up LocCode's connection through the "ecplapiconn" configuration entry. It returns
        /// true and sets Conn only when a row exists and its InActive value reads "False". Every
        /// failure path sets invalidresponse.status to -1 and writes a message into it, so the
        /// caller must pass a non-null object. Each failure is also logged with the query text.
        /// </summary>
        public bool GetConnectionString(string LocCode, invalidgetorders invalidresponse)
        {
            StringBuilder sqlstr = new StringBuilder();
            String ConnectionString = string.Empty;
            bool connectionactive;
            bool completeprocess = false;

            try
            {
                // If the configuration has no "ecplapiconn" entry, the indexer gives null and
                // ToString throws here, which ends in the catch with the generic error message.
                var connect1 = ConfigurationManager.ConnectionStrings["ecplapiconn"].ToString();
                using (SqlConnection connrestapi = new SqlConnection(connect1))
                {
                    if (connrestapi.State == System.Data.ConnectionState.Open)
                    {
                        connrestapi.Close();
                    }

                    sqlstr.Length = 0;
                    // The UNION ALL returns PrimaryConnection when switchConnection is 1 and
                    // SecondaryConnection when it is 2. Rows with any other switch value add
                    // nothing, so such a location is reported as an invalid location code.
                    sqlstr.Append(" select PrimaryConnection as Connection,InActive from ");
                    sqlstr.Append(" FenmedorApiConnectionInfo where switchConnection=1 and LocCode=@LocCode");
                    sqlstr.Append(" Union All");
                    sqlstr.Append(" select SecondaryConnection as Connection,InActive from FenmedorApiConnectionInfo ");
                    sqlstr.Append(" where switchConnection=2 and LocCode=@LocCode");
                    connrestapi.Open();
                    SqlDataAdapter dap = new SqlDataAdapter(sqlstr.ToString(), connrestapi);
                    // A null LocCode is sent as DBNull. Under standard NULL comparison
                    // "LocCode=NULL" matches no row, so the call ends in the invalid-location
                    // branch.
                    dap.SelectCommand.Parameters.AddWithValue("@LocCode", (object)LocCode ?? DBNull.Value);
                    DataSet dsconn = new DataSet();
                    dap.Fill(dsconn, "FenmedorApiConnectionInfo");
                    // Only the first row is read. The query has no ORDER BY, so if both halves of
                    // the union match, which row counts is not fixed by the query.
                    if (dsconn.Tables[0].Rows.Count > 0)
                    {
                        // InActive is compared as text. Only a value whose ToString is exactly
                        // "False", such as a bit 0 read as a bool, counts as active. DBNull
                        // becomes "" and is treated as inactive.
                        connectionactive = dsconn.Tables[0].Rows[0]["InActive"].ToString() == "False";
                        if (connectionactive)
                        {
                            ConnectionString = dsconn.Tables[0].Rows[0]["Connection"].ToString();
                            Conn = ConnectionString;
                            connrestapi.Close();
                            completeprocess = true;
                        }
                        else
                        {
                            invalidresponse.status = -1;
                            invalidresponse.message = "Connection is Inactive...!!!";
                            ExtensionLog.GetExceptionLog("GetOrdersCls", "Connection    is Inactive...!!! Qry:" + sqlstr.ToString(),
                                "CommanMethod", LocCode);
                            completeprocess = false;
                        }
                    }
                    else
                    {
                        invalidresponse.status = -1;
                        invalidresponse.message = "Invalid Location Code...!!!";
                        ExtensionLog.GetExceptionLog("GetOrdersCls", "Invalid Location Code...!!! Qry:" + sqlstr.ToString(),
                            "CommanMethod", LocCode);
                        completeprocess = false;
                    }
                    sqlstr.Length = 0;
                }

            }
            catch (Exception ex)
            {
                invalidresponse.status = -1;
                invalidresponse.message = "got Error! Please try again.";
                ExtensionLog.GetExceptionLog("GetOrdersCls", ex.Message + " Qry:" + sqlstr.ToString(),
                    "CommanMethod", LocCode);
                completeprocess = false;
            }
            return completeprocess;
        }

        #endregion

        #region CheckUserSecurity
        /// <summary>
        /// Returns status 0 with an empty message for a valid login, 130 when a first-time user
        /// gives the right password, and -1 with a message otherwise. If the connection lookup
        /// fails, the status and message set by GetConnectionString are returned as they are. The
        /// branches below are tested in order and only the first match runs.
        /// </summary>
        public invalidgetorders CheckUserSecurity(string LocCode, string UserId, string Pwd, string ipaddress, string ispip, string Devicename, string Modulename)
        {
            invalidgetorders invalidresponse = new invalidgetorders();
            // Doubling single quotes lets these values sit inside the quoted literals of the SQL
            // built below. Pwd is never placed in SQL text; only its hash is.
            UserId = UserId == null ? null : UserId.Replace("'", "''");
            ipaddress = ipaddress == null ? null : ipaddress.Replace("'", "''");
            ispip = ispip == null ? null : ispip.Replace("'", "''");
            Modulename = Modulename == null ? null : Modulename.Replace("'", "''");

            // A separate instance resolves the connection, so the string is read from conn.Conn
            // and not from this object's Conn.
            CommanMethod conn = new CommanMethod();
            if (conn.GetConnectionString(LocCode, invalidresponse))
            {
                StringBuilder sqlstr = new StringBuilder();
                using (SqlConnection mainconnection = new SqlConnection(conn.Conn))
                {
                    try
                    {
                        if (mainconnection.State == System.Data.ConnectionState.Open)
                        {
                            mainconnection.Close();
                        }

                        mainconnection.Open();
                        sqlstr.Length = 0;
                        // Each request that gets a connection first writes an "_Initial Request"
                        // audit row. The business timestamp takes posmain's businessdt, floors its
                        // float day value to midnight, and adds the current time of day. For
                        // example, a clock of 14:05:10 gives the business day at 14:05:10. The
                        // subquery must yield a single value. The last column is the web server's
                        // local time in invariant MM/dd/yyyy HH:mm:ss form.
                        sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                        sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                        sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                        sqlstr.Append(" '" + Modulename + "_Initial Request',1,'" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                        SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                        sqlstr.Length = 0;
                        // An unknown user id is rejected without touching any attempt counter.
                        if (!SqlClass.RecordExists("select userid from users with(nolock) where userid='" + UserId.Trim() + "'", LocCode + "_UserSecurity-Log", conn.Conn))
                        {
                            invalidresponse.status = -1;
                            invalidresponse.message = "Invalid UserId";
                            sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                            sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                            sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                            sqlstr.Append(" '" + Modulename + "_Invalid UserId',1,'" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                            SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                            sqlstr.Length = 0;
                        }
                        else if (SqlClass.RecordExists("select U.userid from users U with(nolock) inner join UserDetails UD (nolock) On U.Userid=UD.userid where U.userid='" + UserId.Trim() + "' and Inactive=1", LocCode + "_UserSecurity-Log", conn.Conn))
                        {
                            // An existing user whose UserDetails row has Inactive=1 is rejected
                            // before any lock or password test.
                            invalidresponse.status = -1;
                            invalidresponse.message = "User is Inactive";
                            sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                            sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                            sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                            sqlstr.Append(" '" + Modulename + "_Inactive UserId',1,'" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                            SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                            sqlstr.Length = 0;
                        }
                        else if (SqlClass.RecordExists("select userid from UserDetails with(nolock) where userid='" + UserId.Trim() + "' and PWDlockTime>Getdate() ", LocCode + "_UserSecurity-Log", conn.Conn))
                        {
                            // The lock is still running because PWDlockTime lies in the future. No
                            // counter changes. The stored time is reparsed with Convert.ToDateTime
                            // and shown as dd-MMM-yyyy HH:mm:ss.
                            String PWDLockdate = SqlClass.StringExecuteScalar("select PWDlockTime from UserDetails with(nolock) where userid='" + UserId.Trim() + "'", LocCode + "_UserSecurity-Log", conn.Conn);
                            invalidresponse.status = -1;
                            invalidresponse.message = "Your account has been locked due to 5 failed login attempts. Please wait till " + Convert.ToDateTime(PWDLockdate).ToString("dd-MMM-yyyy HH:mm:ss") + " to enter user credentials";
                            sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                            sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                            sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                            sqlstr.Append(" '" + Modulename + "_U Attempts more then 5 wrong Credintials.wait -: " + Convert.ToDateTime(PWDLockdate).ToString("dd-MMM-yyyy HH:mm:ss") + "', 1, '" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                            SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                            sqlstr.Length = 0;
                        }
                        else if (SqlClass.RecordExists("select userid from UserDetails with(nolock) where userid='" + UserId.Trim() + "' and firsttimelogin=1 and PWDNoOfAttmptCount<=4", LocCode + "_UserSecurity-Log", conn.Conn))
                        {
                            // This branch covers a first-time login with at most 4 recorded
                            // failures. A wrong password adds 1 to PWDNoOfAttmptCount, while the
                            // right one returns status 130 and leaves the count as it is. A
                            // first-time user whose count is above 4 skips this branch and reaches
                            // the lock branch below. The stored password is compared with
                            // HashAlgoritham.CheckSum(Pwd, ""), and a null Pwd throws inside it,
                            // ending as "invalid format".
                            if (!SqlClass.RecordExists("select userid from users with(nolock) where userid='" + UserId.Trim() + "' and password='" + HashAlgoritham.CheckSum(Pwd, "") + "'", LocCode + "_UserSecurity-Log", conn.Conn))
                            {
                                invalidresponse.status = -1;
                                invalidresponse.message = "Invalid password";
                                SqlClass.GetExecuteNonQuery(" update U set U.PWDNoOfAttmptCount=U.PWDNoOfAttmptCount+1 from  UserDetails U (nolock) where U.userid='" + UserId.Trim() + "'", LocCode + "_UserSecurity-Log", conn.Conn);
                                sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                                sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                                sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                                sqlstr.Append(" '" + Modulename + "_First Time Login-Invalid password', 1, '" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                                SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                                sqlstr.Length = 0;
                            }
                            else
                            {
                                invalidresponse.status = 130;
                                invalidresponse.message = "User need to change password...!!!";
                                sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                                sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                                sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                                sqlstr.Append(" '" + Modulename + "_User need to change password', 1, '" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                                SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                                sqlstr.Length = 0;
                            }
                        }
                        else if (SqlClass.RecordExists("select userid from UserDetails with(nolock) where userid='" + UserId.Trim() + "' and PWDNoOfAttmptCount>4 ", LocCode + "_UserSecurity-Log", conn.Conn))
                        {
                            // The count is checked only when a request arrives, so the failure
                            // that raises it from 4 to 5 still answers "Invalid password". The
                            // next request lands here. Here the lock is set to now plus
                            // SECURITY/FiveWrongPwdResetMinutes minutes (default "1") and the
                            // count is reset to 0. For example, with a count of 5 and a setting of
                            // "15", the user is locked for 15 minutes. A non-numeric setting makes
                            // Convert.ToInt32 throw, and the catch returns "invalid format".
                            CommanMethod commanmethod = new CommanMethod();
                            int FiveWrongPwdResetMinutes = Convert.ToInt32(commanmethod.GetIniSetting("SECURITY", "FiveWrongPwdResetMinutes", "1", LocCode, conn.Conn));
                            SqlClass.GetExecuteNonQuery(" update U set U.PWDLockTime=  (DATEADD(minute," + FiveWrongPwdResetMinutes + ",  Getdate())),U.PWDNoOfAttmptCount=0 from  UserDetails U (nolock) where U.userid='" + UserId.Trim() + "'", LocCode + "_UserSecurity-Log", conn.Conn);
                            String PWDLockdate = SqlClass.StringExecuteScalar("select PWDlockTime from UserDetails with(nolock) where userid='" + UserId.Trim() + "'", LocCode + "_UserSecurity-Log", conn.Conn);
                            invalidresponse.status = -1;
                            invalidresponse.message = "Your account has been locked due to 5 failed login attempts. Please wait till " + Convert.ToDateTime(PWDLockdate).ToString("dd-MMM-yyyy HH:mm:ss") + " to enter user credentials";
                            sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                            sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                            sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                            sqlstr.Append(" '" + Modulename + "_U are Attempts 5 wrong Credintials.Should wait until : " + Convert.ToDateTime(PWDLockdate).ToString("dd-MMM-yyyy HH:mm:ss") + "', 1, '" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                            SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                            sqlstr.Length = 0;
                        }
                        else if (SqlClass.RecordExists("select userid from users with(nolock) where userid='" + UserId.Trim() + "' and password='" + HashAlgoritham.CheckSum(Pwd, "") + "'", LocCode + "_UserSecurity-Log", conn.Conn))
                        {
                            // On success PWDLockTime is set to now, so the "PWDlockTime>Getdate()"
                            // test fails on later requests, and the failure count goes back to 0.
                            invalidresponse.status = 0;
                            invalidresponse.message = "";
                            SqlClass.GetExecuteNonQuery(" update U set U.PWDLockTime= Getdate(),U.PWDNoOfAttmptCount=0 from  UserDetails U (nolock) where U.userid='" + UserId.Trim() + "'", LocCode + "_UserSecurity-Log", conn.Conn);
                            sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                            sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                            sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                            sqlstr.Append(" '" + Modulename + "_Valid User', 1, '" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                            SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                            sqlstr.Length = 0;
                        }
                        else
                        {
                            // A wrong password for a user who is not on a first-time login adds 1
                            // to the count. Five such failures in a row lead to the lock branch on
                            // the following request.
                            invalidresponse.status = -1;
                            invalidresponse.message = "Invalid password";
                            SqlClass.GetExecuteNonQuery(" update U set U.PWDNoOfAttmptCount=U.PWDNoOfAttmptCount+1 from  UserDetails U (nolock) where U.userid='" + UserId.Trim() + "'", LocCode + "_UserSecurity-Log", conn.Conn);
                            sqlstr.Append(" Insert Into AuditWeb Values('REQUEST','" + UserId + "',");
                            sqlstr.Append(" (select cast(floor(cast(businessdt as float)) as datetime) + convert(time,getdate()) as businessdt from posmain (nolock)),");
                            sqlstr.Append(" '" + ipaddress + "','" + ispip + "',");
                            sqlstr.Append(" '" + Modulename + "_Invalid password', 1, '" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                            SqlClass.GetExecuteNonQuery(sqlstr.ToString(), LocCode + "_UserSecurity-Log", conn.Conn);
                            sqlstr.Length = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception reaches this catch, including a null UserId at its first
                        // Trim. Audit rows written before the failure stay in place.
                        SqlClass.GetErrorMessage("Error in User Security Api Userid:" + UserId, ex.Message, LocCode + "_UserSecurity-Log");
                        invalidresponse.status = -1;
                        invalidresponse.message = "invalid format";
                    }
                    finally
                    {
                        if (mainconnection.State == System.Data.ConnectionState.Open)
                        {
                            mainconnection.Close();
                        }
                    }
                }
            }

            return invalidresponse;
        }

        #endregion

        #region GetIniSetting
        /// <summary>
        /// Read INI Settings Value 
        /// </summary>
        public String GetIniSetting(String AppName, String KeyName, String DefVal, String loccode, String ConnectionString)
        {
            string sqlstr = "";
            // IniValue starts as DefVal, so the default is returned whenever the query fails or
            // finds nothing.
            String IniValue = DefVal;
            try
            {
                using (SqlConnection mycon = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand sqlCom = new SqlCommand())
                    {
                        sqlstr = "Select INIValue from INISetting (NoLock) Where INIHead =@AppName And INIStr=@KeyName";
                        sqlCom.CommandText = sqlstr;
                        // Both keys are upper-cased and trimmed, so only rows whose INIHead and
                        // INIStr equal those forms match. A null AppName or KeyName throws here
                        // and the default is returned.
                        sqlCom.Parameters.AddWithValue("@AppName", AppName.ToUpper().Trim());
                        sqlCom.Parameters.AddWithValue("@KeyName", KeyName.ToUpper().Trim());
                        sqlCom.Connection = mycon;
                        if (mycon.State == System.Data.ConnectionState.Closed)
                        {
                            mycon.Open();
                        }
                        SqlDataAdapter sqlDA = new SqlDataAdapter(sqlCom);
                        DataSet dctab = new DataSet();
                        sqlDA.Fill(dctab);
                        sqlCom.Dispose();
                        mycon.Close();
                        if (dctab.Tables[0].Rows.Count > 0)
                        {
                            // Only the first column of the first row is used. A stored NULL
                            // becomes "" and not the default.
                            IniValue = dctab.Tables[0].Rows[0][0].ToString();
                        }
                        else
                        {
                            IniValue = DefVal;
                        }
                    }
                    return IniValue;
                }
            }
            catch (Exception ex)
            {
                SqlClass.GetErrorMessage("GetIniSetting", ex.Message + " Qry:" + sqlstr,
                    loccode + "_CommanMethod");
                return IniValue;
            }
        }

        #endregion

        #region SaveDeviceData

        /// <summary>
        /// Inserts a ModulewiseHourlyData row only when ModuleCode is nonzero or DeviceName is not
        /// "". The DeviceUtilization/AnalyseDeviceUtilization setting must also read "Y", ignoring
        /// case and spaces, and its default is "N". A null DeviceName passes the first test and is
        /// stored as "". Errors are logged, not thrown.
        /// </summary>
        public void SaveDeviceData(string DeviceName, int ModuleCode, string Userid, string loccode, string ConnectionString)
        {
            StringBuilder sqlstrdev = new StringBuilder();
            try
            {
                if (ModuleCode != 0 || DeviceName != "")
                {
                    String AnalysisDeviceControl = GetIniSetting(@"DeviceUtilization",
                       "AnalyseDeviceUtilization", "N", loccode, ConnectionString);
                    if (AnalysisDeviceControl.Trim().ToUpper() == "Y")
                    {
                        using (SqlConnection sqlconn = new SqlConnection(ConnectionString))
                        {
                            // ModuleCode is an int and goes straight into the text; the device
                            // name and user id travel as parameters.
                            sqlstrdev.Append(" insert into ModulewiseHourlyData values(getdate()," + ModuleCode + ",@DeviceName,@Userid)");
                            if (sqlconn.State == System.Data.ConnectionState.Closed)
                            {
                                sqlconn.Open();
                            }
                            SqlCommand comm = new SqlCommand(sqlstrdev.ToString(), sqlconn);
                            comm.Parameters.AddWithValue("@DeviceName", DeviceName ?? "");
                            comm.Parameters.AddWithValue("@Userid", Userid ?? "");
                            comm.ExecuteNonQuery();
                            sqlstrdev.Length = 0;
                            if (sqlconn.State == System.Data.ConnectionState.Open)
                            {
                                sqlconn.Close();
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                SqlClass.GetErrorMessage("Error: SaveDeviceData for Device Analysis User id:" + Userid + " Qry:" + sqlstrdev.ToString() + " Got Error: ", ex.Message,
                    loccode + "_AnalysisDeviceUtilization-Log");
            }
        }

        #endregion
    }
}
