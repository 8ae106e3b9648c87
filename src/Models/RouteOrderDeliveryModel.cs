/*
 * Carries a location code together with an array of order ids.
 */
namespace BrateVex.Models
{


    public class RouteOrderDeliveryModel
    {
        public string LocCode { get; set; }
        public string [] OrderId { get; set; }
    }
  
}
