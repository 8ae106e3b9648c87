/*
 * Data shape with no logic: a status and message reply carrying version, business date, user and
 * location codes plus a list of RTVList rows, each holding Trid, RTVId, TraninNo and hubname.
 */
using System.Collections.Generic;
using System.Web;

namespace BrateVex.Models.SecondSale
{
    public class LogInProp
    {
        public int status { get; set; }
        public string message { get; set; }
        public string versionno { get; set; }
        public string businessdt { get; set; }
        /// <summary>
        /// A public field, not a property, set to an empty list so a new instance never holds a
        /// null list.
        /// </summary>
        public List<RTVList> RtvList = new List<RTVList>();
        public string userid { get; set; }
        public string locationcode { get; set; }
    }

    public class RTVList
    {
        public int Trid { get; set; }
        public string RTVId { get; set; }
        public int TraninNo { get; set; }
        public string hubname { get; set; }
    }
}
