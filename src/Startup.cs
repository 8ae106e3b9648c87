/*
 * OWIN startup entry; Configuration delegates setup to ConfigureAuth in the partial Startup.
 */
using Microsoft.Owin;
using Owin;

namespace BrateVex
{
    public partial class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            ConfigureAuth(app);
        }
    }
}
