/*
 * Pairs a pick id with its sub type as two strings.
 */
namespace BrateVex.Models
{
    public class PickIdSubTypeModel
    {
        public string SubType { get; set; }
        public string PickId { get; set; }
    }
}
