/*
 * Plain data shapes returned by the account endpoints. ManageInfoViewModel gathers the local
 * provider, the email, the linked logins and the available external providers, and uses the two
 * smaller types for its lists.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BrateVex.Models
{
    public class ManageInfoViewModel
    {
        public string LocalLoginProvider { get; set; }

        public string Email { get; set; }

        public IEnumerable<UserLoginInfoViewModel> Logins { get; set; }

        public IEnumerable<ExternalLoginViewModel> ExternalLoginProviders { get; set; }
    }

    /// <summary>
    /// One external login provider and the address that starts a login with it.
    /// </summary>
    public class ExternalLoginViewModel
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string State { get; set; }
    }

    /// <summary>
    /// Identifies one linked login by its provider name and that provider's key for the user.
    /// </summary>
    public class UserLoginInfoViewModel
    {
        public string LoginProvider { get; set; }

        public string ProviderKey { get; set; }
    }
}
