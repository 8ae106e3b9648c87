/*
 * Nested response for route order delivery. Each order carries packed information with a total
 * crate count and per-subtype breakdowns, and each breakdown lists labelled crate counts.
 * RouteOrderDetails adds the order list to the shared success, message and status fields.
 */
using System.Collections.Generic;
using System.Data.SqlClient;


namespace BrateVex.Models
{
    public class RouteOrderDetails : HttpStatusModel
    {
        public  ICollection<OrderDetails> orders { get; set; }
    }
    public class OrderDetails
    {
        public string order_id { get; set; }
        public OrderPackedInfo packed_info { get; set; }
    }
    public class OrderPackedInfo
    {
        /// <summary>
        /// Nothing in these classes ties total_crates to the sum of the sub-type totals or crate
        /// counts.
        /// </summary>
        public int total_crates { get; set; }
        public ICollection<OrderSubtypeInfo> sub_types { get; set; }
    }
    public class OrderSubtypeInfo 
    {
        public string crate_type { get; set; }
        public string crate_type_label { get; set; }
        public string cart_label { get; set; }
        public int total { get; set; }
        public ICollection<OrderCrateInfo> crate_info { get; set; }

    };
    public class OrderCrateInfo 
    {
        public string label { get; set; }
        public int crate_count { get; set; }
    }

}
