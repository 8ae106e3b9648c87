/*
 * Builds a delivery route payload for a list of order ids, one order at a time. For each order,
 * OrderPackedDetails reads its pick rows, OrderSubtypeDetails turns each row into a subtype entry,
 * and OrderCrateDetails reads that entry's crates from a stored procedure. While reading,
 * OrderCrateDetails adds crate counts into the subtype and order totals through the objects passed
 * down. The helpers log and rethrow, so any failure turns the whole response into status 103
 * carrying the error message.
 */
using BrateVex.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace BrateVex.Service
{
    public class OrderDeliveryRouteService
    {
        /// <summary>
        /// Shared by every call and thread; OrderPackedDetails assigns it just before each use.
        /// </summary>
        static string Query = string.Empty;
        // Each request's own location, which flows into the tasks it starts.
        static AsyncLocal<string> LocCode = new AsyncLocal<string>();
        public Task<object> GetOrderDeliveryRouteInfo(RouteOrderDeliveryModel OrderDeliveryObj, CommanMethod obj)
        {
            // This must be set before the Task.Run calls below, since a value set later would not
            // reach tasks already started. The helpers read it only for error logging.
            LocCode.Value = OrderDeliveryObj.LocCode;
            object response = new object();
            RouteOrderDetails RouteOrderInfo = new RouteOrderDetails();
            try
            {
                OrderDetails orderInfo = new OrderDetails();
                List<OrderDetails> OrderInfo = new List<OrderDetails>();


                foreach (string Order in OrderDeliveryObj.OrderId)
                {
                    orderInfo = new OrderDetails();
                    orderInfo.order_id = Order;
                    // Result blocks until the order is done, so orders still run one after
                    // another. A failure surfaces as an AggregateException, whose message is what
                    // the catch below puts in Message.
                    orderInfo.packed_info = Task.Run(() => OrderPackedDetails(Order, obj)).Result;
                    OrderInfo.Add(orderInfo);
                }
                RouteOrderInfo.orders = OrderInfo;

                // 100 marks success; the failure path sets 103 and never assigns Success.
                RouteOrderInfo.Status = 100;
                RouteOrderInfo.Success = true;
                RouteOrderInfo.Message = "Success";
                response = RouteOrderInfo;

                // The task is already complete when returned; all the work happened synchronously
                // above.
                return Task.FromResult(response);
            }
            catch (Exception ex)
            {
                RouteOrderInfo.Status = 103;
                RouteOrderInfo.Message = ex.Message;
                response = RouteOrderInfo;
                return Task.FromResult(response);
            }
        }

        //This Method is used to get following Info (Pick_id, Sub_Type) Detail's
        public static OrderPackedInfo OrderPackedDetails(string OrderId, CommanMethod obj)
        {
            List<PickIdSubTypeModel> PickIdandSubType = new List<PickIdSubTypeModel>();
            try
            {
                OrderPackedInfo orderPackedobj = new OrderPackedInfo();

                using (SqlConnection myConnection = new SqlConnection(obj.Conn))
                {
                    Query = "SELECT PICKID, SUBTYPE  FROM PICKORDERMAST (NOLOCK) WHERE ORDERID = @OrderId";
                    SqlCommand myCommand = new SqlCommand(Query, myConnection);
                    // A null order id is sent as SQL NULL rather than failing to bind.
                    myCommand.Parameters.Add("@OrderId", SqlDbType.VarChar).Value = (object)OrderId ?? DBNull.Value;
                    myConnection.Open();
                    myCommand.ExecuteNonQuery();

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // Each PICKORDERMAST row for the order becomes one pick id and subtype pair.
                    // With no rows, sub_types comes back empty and total_crates keeps its initial
                    // value.
                    while (myReader.Read())
                    {
                        PickIdSubTypeModel PickandSubType = new PickIdSubTypeModel();
                        PickandSubType.PickId = myReader["PICKID"].ToString();
                        PickandSubType.SubType = myReader["SUBTYPE"].ToString();

                        PickIdandSubType.Add(PickandSubType);
                    }
                }
                // This runs after the connection is closed. The crate queries open their own
                // connections and add into orderPackedobj.total_crates.
                orderPackedobj.sub_types = OrderSubtypeDetails(orderPackedobj, PickIdandSubType, OrderId, obj);
                return orderPackedobj;
            }
            catch (Exception ex)
            {
                ExtensionLog.GetExceptionLog("Class_Name :- OrderDeliveryRouteService", "Error in OrderPackedDetails Method " + ex.Message, "FenmedorApi_ErrorLog", LocCode.Value);
                // Rethrown after logging so GetOrderDeliveryRouteInfo reports status 103.
                throw ex;
            }
        }

        //This Method is used to Get Sub_Type Info Details
        public static List<OrderSubtypeInfo> OrderSubtypeDetails(OrderPackedInfo orderPackedobj, List<PickIdSubTypeModel> PickIdSubType, string OrderId, CommanMethod obj)
        {
            List<OrderSubtypeInfo> SubtypeInfo = new List<OrderSubtypeInfo>();
            try
            {
                foreach (PickIdSubTypeModel SingleRecord in PickIdSubType)
                {
                    OrderSubtypeInfo SubTypeobj = new OrderSubtypeInfo();
                    // A subtype X gets the label X_Items.
                    SubTypeobj.crate_type_label = SingleRecord.SubType + "_Items";
                    SubTypeobj.crate_type = SingleRecord.SubType;
                    SubTypeobj.crate_info = OrderCrateDetails(SubTypeobj, orderPackedobj, SingleRecord, OrderId, obj);
                    SubtypeInfo.Add(SubTypeobj);
                }
                return SubtypeInfo;
            }
            catch (Exception ex)
            {
                ExtensionLog.GetExceptionLog("Class_Name :- OrderDeliveryRouteService", "Error in OrderSubtypeDetails Method " + ex.Message, "FenmedorApi_ErrorLog", LocCode.Value);
                throw ex;
            }
        }

        //This Method is used to Get Crate Info Details
        public static List<OrderCrateInfo> OrderCrateDetails(OrderSubtypeInfo orderSubtypeobj, OrderPackedInfo orderPackedobj, PickIdSubTypeModel PickIdSubType, string OrderId, CommanMethod obj)
        {
            List<OrderCrateInfo> CrateInfo = new List<OrderCrateInfo>();
            try
            {
                using (SqlConnection myConnection = new SqlConnection(obj.Conn))
                {
                    // One stored procedure call per pick row, keyed by both the order id and the
                    // pick id.
                    SqlCommand myCommand = new SqlCommand("SP_OrderDeliveryCartInfo", myConnection);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    myCommand.Parameters.Add("@OrderId", SqlDbType.VarChar).Value = OrderId;
                    myCommand.Parameters.Add("@PickId", SqlDbType.VarChar).Value = PickIdSubType.PickId;
                    myConnection.Open();
                    myCommand.ExecuteNonQuery();

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        OrderCrateInfo crate_infoObj = new OrderCrateInfo();
                        crate_infoObj.label = myReader["Positionid"].ToString();
                        // A NULL or non-numeric CRATECOUNT makes Convert.ToInt32 throw, which is
                        // logged and rethrown.
                        crate_infoObj.crate_count = Convert.ToInt32(myReader["CRATECOUNT"].ToString());
                        // Overwritten on each row, so the subtype keeps the CartId of the last row
                        // read.
                        orderSubtypeobj.cart_label = myReader["CartId"].ToString();
                        orderPackedobj.total_crates = orderPackedobj.total_crates + Convert.ToInt32(myReader["CRATECOUNT"].ToString());
                        // Totals accumulate across rows and calls. Rows with CRATECOUNT 2 and 3
                        // give this subtype a total of 5 and raise the order's total_crates by 5,
                        // on top of what other subtypes added.
                        orderSubtypeobj.total = orderSubtypeobj.total + Convert.ToInt32(myReader["CRATECOUNT"].ToString());
                        CrateInfo.Add(crate_infoObj);
                    }
                }
                return CrateInfo;
            }
            catch (Exception ex)
            {
                ExtensionLog.GetExceptionLog("Class_Name :- OrderDeliveryRouteService", "Error in OrderCrateDetails Method " + ex.Message, "FenmedorApi_ErrorLog", LocCode.Value);
                throw ex;
            }
        }
    }
}
