/*
 * Request bodies for the account endpoints. One carries an external access token to link to the
 * user; the other names a provider and key to unlink. Model validation requires every field.
 */
using System.ComponentModel.DataAnnotations;

namespace BrateVex.Models
{
    public class AddExternalLoginBindingModel
    {
        [Required]
        [Display(Name = "External access token")]
        public string ExternalAccessToken { get; set; }
    }

    public class RemoveLoginBindingModel
    {
        [Required]
        [Display(Name = "Login provider")]
        public string LoginProvider { get; set; }

        [Required]
        [Display(Name = "Provider key")]
        public string ProviderKey { get; set; }
    }
}
