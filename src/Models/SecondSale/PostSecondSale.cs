/*
 * Data shapes with no logic. PostSecondSaleProp carries a batch of SStran rows (skucode, mrp, qty,
 * loccode) with user, device, location, date and module code. ResponseSecondsale answers with
 * status, msg and userid. RTVListprop returns RefreshRTVList rows whose four fields have the same
 * names and types as RTVList's.
 */
using BrateVex.Models.Users;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;

namespace BrateVex.Models.SecondSale
{
    public class PostSecondSaleProp
    {
        public int status { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// A public field set to an empty list, so callers can add rows without first checking for
        /// null.
        /// </summary>
        public List<SStran> sstran = new List<SStran>();
        public string userid { get; set; }
        public string devicename { get; set; }
        public string loccode { get; set; }
        public string sdate { get; set; }
        public int ModuleCode { get; set; }
    }

    public class SStran
    {
        public string skucode { get; set; }
        /// <summary>
        /// Price and quantity are doubles, so a fractional qty such as 1.5 passes through
        /// unchanged.
        /// </summary>
        public double mrp { get; set; }
        public double qty { get; set; }
        public string loccode { get; set; }
    }

    public class ResponseSecondsale
    {
        public int status { get; set; }
        public string msg { get; set; }
        public string userid { get; set; }
    }

    public class RTVListprop
    {
        public int status { get; set; }
        public string message { get; set; }
        public string userid { get; set; }
        /// <summary>
        /// Like sstran, this list starts empty rather than null.
        /// </summary>
        public List<RefreshRTVList> RtvList = new List<RefreshRTVList>();
      
    }
    public class RefreshRTVList
    {
        public int Trid { get; set; }
        public string RTVId { get; set; }
        public int TraninNo { get; set; }
        public string hubname { get; set; }
    }
}
