/*
 * Data shapes for one location's master-data reply. skumasterlist pairs a status, message,
 * business date and location code with seven lists: skumaster, plumaster, skubarcodelink,
 * groupMast, loctrinmast, loctrintran and plumasterIndex. None of these types holds logic, and
 * SkumasterProp declares no members. Every list starts empty, so a reply with nothing to send
 * still carries empty lists rather than nulls.
 */
using System.Collections.Generic;
using System.Web;

namespace BrateVex.Models.SecondSale
{
    public class SkumasterProp
    {
    }

    public class skumasterlist
    {
        public int status { get; set; }
        public string message { get; set; }
        public string businessdt { get; set; }
        public string loccode { get; set; }
       
        /// <summary>
        /// Each list is a public field rather than a property, and its initialiser is the only
        /// thing that keeps it non-null; assigning null later removes that guarantee.
        /// </summary>
        public List<skumaster> skumaster = new List<skumaster>();
        public List<plumaster> plumaster = new List<plumaster>();

        public List<skubarcodelink> skubarcodelink = new List<skubarcodelink>();

        public List<GroupMast> groupMast = new List<GroupMast>();

        public List<LocTrinMast> loctrinmast = new List<LocTrinMast>();

        public List<LocTrinTran> loctrintran = new List<LocTrinTran>();

        public List<PlumasterIndex> plumasterIndex = new List<PlumasterIndex>();

    }
    /// <summary>
    /// TranInNo is a double here, while RTVList.TraninNo is an int, so the same kind of number can
    /// arrive in two numeric types.
    /// </summary>
    public class LocTrinMast
    {
        public string LocCodeIn { get; set; }
        public double TranInNo { get; set; }
        public string LocCodeOut { get; set; }
        public string TranInDate { get; set; }
       
    }
    /// <summary>
    /// Carries the same Loccodein and TraninNo pair of values as LocTrinMast. No reference between
    /// the two types exists, so rows match only by equal values.
    /// </summary>
    public class LocTrinTran
    {
        public string Loccodein { get; set; }
        public double TraninNo { get; set; }
        public string Skucode { get; set; }
        public string Plucode { get; set; }
        public string barcode { get; set; }
        /// <summary>
        /// Quantity and every price field are doubles; none is range-checked, so zero or negative
        /// values are kept as given.
        /// </summary>
        public double QtyRecd { get; set; }
        public double Price { get; set; }
        public double costprice { get; set; }
        public double MRP { get; set; }
        public double ACP { get; set; }
        public double SalePrice { get; set; }
        public double LastCostPrice { get; set; }
        public double LastACP { get; set; }
    }

    public class PlumasterIndex
    {
        public string SkuCode { get; set; }
        public string PluCode { get; set; }
        public string PluBatchNo { get; set; }
        public string PluAltNo { get; set; }
        /// <summary>
        /// ExpiryDate, LastUpdated and MfgDate are plain strings, so the type enforces no date
        /// format. Only PluQty, GRNNo and BestBefore are numeric.
        /// </summary>
        public string ExpiryDate { get; set; }
        public double PluQty { get; set; }
        public int GRNNo { get; set; }
        public string CreatedBy { get; set; }
        public string LastUpdated { get; set; }
        public int BestBefore { get; set; }
        public string MfgDate { get; set; }
    }
    public class skumaster
    {
        public string skucode { get; set; }
        public string skudesc { get; set; }
        public string eancode { get; set; }
       
        /// <summary>
        /// A plain bool, so a row built without setting it reads as false.
        /// </summary>
        public bool allowdecimal { get; set; }
       
        public string packsize { get; set; }
       
        public string RackNo { get; set; }
       
        /// <summary>
        /// qoh is a double, while the SKU stock reply elsewhere carries qoh as a decimal.
        /// </summary>
        public double qoh { get; set; }
        
        public string Groupcode { get; set; }
    }

    public class plumaster
    {
        public string skucode { get; set; }
        public string plucode { get; set; }
        public string eancode { get; set; }
    }

    public class skubarcodelink
    {
        public string skucode { get; set; }
        public string plucode { get; set; }
        public string barcode { get; set; }
    }

    public class GroupMast
    {
        public string GroupCode { get; set; }
        /// <summary>
        /// MaintainBatch is an int rather than a bool, so any integer value is stored unchanged.
        /// </summary>
        public int MaintainBatch { get; set; }
    }
}
