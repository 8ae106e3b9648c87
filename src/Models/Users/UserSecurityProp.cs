namespace BrateVex.Models.Users
{
    /// <summary>
    /// Request for the store user login check: the store, the user and password, and the device
    /// and module asking.
    /// </summary>
    public class UserSecurityProp
    {
        public string LocCode { get; set; }
        public string UserId { get; set; }
        public string Pwd { get; set; }
        public string Devicename { get; set; }
        public string Modulename { get; set; }
        public int ModuleCode { get; set; }
    }
}
