/*
 * Data shapes for a qoh lookup: SkuIdQohClsprop sends a LocationCode with skuid entries, and
 * RespSkuList answers with Status, Message, one SkuList per skucode holding qoh and a string
 * timestamp, and MissingSku entries. Its list fields are initialized inline, so they start empty
 * rather than null.
 */
using System.Collections.Generic;

namespace BrateVex
{
    public class SkuQohPropCls
    {
    }

    public class SkuIdQohClsprop
    {
        public string LocationCode { get; set; }
        public List<SkuIdListProp> SkuIdList = new List<SkuIdListProp>();
    }

    public class SkuIdListProp
    {
        public int skuid { get; set; }
    }

    public class RespSkuList
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public string LocationCode { get; set; }
        public List<MissingSku> missingskus = new  List<MissingSku>();
        public List<SkuList> SkuLists = new List<SkuList>();
    }
    public class SkuList
    {
        public int skucode { get; set; }
        public decimal qoh { get; set; }
        public string qohlastupdatedtimestamp { get; set; }
    }

    public class MissingSku
    {
        public int skucode { get; set; }
    }
}
