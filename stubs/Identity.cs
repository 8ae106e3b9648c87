// Stand-in for the Microsoft.AspNet.Identity.Core, .EntityFramework and .Owin packages, which are
// not served here: the user manager (password check with a PBKDF2 hash, claims identity, external
// logins), its store over EntityFramework 6 (tables AspNetUsers and AspNetUserLogins) and the
// OWIN glue that makes one context and one manager per request.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.AspNet.Identity
{
    public static class DefaultAuthenticationTypes
    {
        public const string ExternalCookie = "ExternalCookie";
        public const string ExternalBearer = "ExternalBearer";
    }

    public class IdentityResult
    {
        public IdentityResult(params string[] errors)
        {
            Errors = errors;
        }

        /// <summary>
        /// In this stub a result with no errors, such as new IdentityResult(), counts as succeeded,
        /// and null errors would throw here. In the library, any result built through this
        /// constructor is failed and only Success succeeds.
        /// </summary>
        public bool Succeeded
        {
            get { return !Errors.Any(); }
        }

        public IEnumerable<string> Errors { get; private set; }

        public static IdentityResult Success
        {
            get { return new IdentityResult(); }
        }
    }

    public class UserLoginInfo
    {
        public UserLoginInfo(string loginProvider, string providerKey)
        {
            LoginProvider = loginProvider;
            ProviderKey = providerKey;
        }

        public string LoginProvider { get; private set; }
        public string ProviderKey { get; private set; }
    }

    public static class IdentityExtensions
    {
        /// <summary>
        /// A null identity gives null here, unlike the library, which throws ArgumentNullException.
        /// </summary>
        public static string GetUserId(this IIdentity identity)
        {
            ClaimsIdentity claims = identity as ClaimsIdentity;
            Claim id = claims == null ? null : claims.FindFirst(ClaimTypes.NameIdentifier);
            return id == null ? null : id.Value;
        }
    }

    public interface IUserStore<TUser>
    {
        Task<TUser> FindByIdAsync(string userId);
        Task<TUser> FindByNameAsync(string userName);
        Task<TUser> FindAsync(UserLoginInfo login);
        Task<IList<UserLoginInfo>> GetLoginsAsync(TUser user);
        Task AddLoginAsync(TUser user, UserLoginInfo login);
        Task RemoveLoginAsync(TUser user, UserLoginInfo login);
        Task UpdateAsync(TUser user);
    }

    /// <summary>
    /// Rules for new user names; kept for the site's settings, as no job here creates a user.
    /// </summary>
    public class UserValidator<TUser> where TUser : IdentityUser
    {
        public UserValidator(UserManager<TUser> manager)
        {
        }

        public bool AllowOnlyAlphanumericUserNames { get; set; }
        public bool RequireUniqueEmail { get; set; }
    }

    /// <summary>
    /// Rules for new passwords; kept for the site's settings, as no job here sets a password.
    /// </summary>
    public class PasswordValidator
    {
        public int RequiredLength { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }
    }

    /// <summary>
    /// Password hashes as base64 of a zero byte, a random 16-byte salt and 32 bytes of
    /// PBKDF2 (HMAC-SHA1, 1000 rounds) of the password.
    /// </summary>
    public static class PasswordHasher
    {
        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            // A null password gives false here; the library's hasher throws ArgumentNullException
            // for it.
            if (hashedPassword == null || password == null)
            {
                return false;
            }
            byte[] hash = Convert.FromBase64String(hashedPassword);
            if (hash.Length != 49 || hash[0] != 0)
            {
                return false;
            }
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, hash.Skip(1).Take(16).ToArray(), 1000))
            {
                return pbkdf2.GetBytes(32).SequenceEqual(hash.Skip(17));
            }
        }
    }

    public class UserManager<TUser> where TUser : IdentityUser
    {
        public UserManager(IUserStore<TUser> store)
        {
            Store = store;
        }

        protected IUserStore<TUser> Store { get; private set; }
        public UserValidator<TUser> UserValidator { get; set; }
        public PasswordValidator PasswordValidator { get; set; }
        public DataProtectorTokenProvider<TUser> UserTokenProvider { get; set; }

        public async Task<TUser> FindAsync(string userName, string password)
        {
            TUser user = await Store.FindByNameAsync(userName);
            return user != null && PasswordHasher.VerifyHashedPassword(user.PasswordHash, password) ? user : null;
        }

        public Task<TUser> FindAsync(UserLoginInfo login)
        {
            return Store.FindAsync(login);
        }

        public Task<TUser> FindByIdAsync(string userId)
        {
            return Store.FindByIdAsync(userId);
        }

        /// <summary>
        /// Only the id and name claims are added here. The library's factory also adds the
        /// identity-provider and security-stamp claims, roles and the user's stored claims.
        /// </summary>
        public Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            ClaimsIdentity identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            return Task.FromResult(identity);
        }

        public async Task<IList<UserLoginInfo>> GetLoginsAsync(string userId)
        {
            TUser user = await Store.FindByIdAsync(userId);
            // An unknown user id gives an empty list here, where the library throws
            // InvalidOperationException.
            return user == null ? new List<UserLoginInfo>() : await Store.GetLoginsAsync(user);
        }

        public async Task<IdentityResult> AddLoginAsync(string userId, UserLoginInfo login)
        {
            TUser user = await Store.FindByIdAsync(userId);
            if (user == null)
            {
                return new IdentityResult("UserId not found.");
            }
            if (await Store.FindAsync(login) != null)
            {
                return new IdentityResult("A user with that external login already exists.");
            }
            await Store.AddLoginAsync(user, login);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> RemoveLoginAsync(string userId, UserLoginInfo login)
        {
            TUser user = await Store.FindByIdAsync(userId);
            if (user == null)
            {
                return new IdentityResult("UserId not found.");
            }
            await Store.RemoveLoginAsync(user, login);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> RemovePasswordAsync(string userId)
        {
            TUser user = await Store.FindByIdAsync(userId);
            if (user == null)
            {
                return new IdentityResult("UserId not found.");
            }
            // Unlike the library, the security stamp is not changed when the password is removed.
            user.PasswordHash = null;
            await Store.UpdateAsync(user);
            return IdentityResult.Success;
        }
    }
}

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
    }

    public class IdentityUserLogin
    {
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string UserId { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        /// <summary>
        /// The schema ships as SQL, so there is no older schema to check for.
        /// </summary>
        public IdentityDbContext(string nameOrConnectionString, bool throwIfV1Schema)
            : base(nameOrConnectionString)
        {
        }

        public virtual IDbSet<TUser> Users { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
            modelBuilder.Entity<IdentityUserLogin>()
                .HasKey(l => new { l.LoginProvider, l.ProviderKey, l.UserId })
                .ToTable("AspNetUserLogins");
        }
    }

    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }

        private DbSet<TUser> Users
        {
            get { return Context.Set<TUser>(); }
        }

        private DbSet<IdentityUserLogin> Logins
        {
            get { return Context.Set<IdentityUserLogin>(); }
        }

        public Task<TUser> FindByIdAsync(string userId)
        {
            return Users.FirstOrDefaultAsync(u => u.Id == userId);
        }

        public Task<TUser> FindByNameAsync(string userName)
        {
            return Users.FirstOrDefaultAsync(u => u.UserName == userName);
        }

        public async Task<TUser> FindAsync(UserLoginInfo login)
        {
            IdentityUserLogin found = await Logins.FirstOrDefaultAsync(l => l.LoginProvider == login.LoginProvider && l.ProviderKey == login.ProviderKey);
            return found == null ? null : await FindByIdAsync(found.UserId);
        }

        public async Task<IList<UserLoginInfo>> GetLoginsAsync(TUser user)
        {
            List<IdentityUserLogin> logins = await Logins.Where(l => l.UserId == user.Id).ToListAsync();
            return logins.Select(l => new UserLoginInfo(l.LoginProvider, l.ProviderKey)).ToList();
        }

        public Task AddLoginAsync(TUser user, UserLoginInfo login)
        {
            Logins.Add(new IdentityUserLogin { LoginProvider = login.LoginProvider, ProviderKey = login.ProviderKey, UserId = user.Id });
            return Context.SaveChangesAsync();
        }

        public async Task RemoveLoginAsync(TUser user, UserLoginInfo login)
        {
            IdentityUserLogin found = await Logins.FirstOrDefaultAsync(l => l.UserId == user.Id && l.LoginProvider == login.LoginProvider && l.ProviderKey == login.ProviderKey);
            if (found != null)
            {
                Logins.Remove(found);
                await Context.SaveChangesAsync();
            }
        }

        public Task UpdateAsync(TUser user)
        {
            return Context.SaveChangesAsync();
        }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
    public class IdentityFactoryOptions<T>
    {
        public IDataProtectionProvider DataProtectionProvider { get; set; }
    }

    public class DataProtectorTokenProvider<TUser>
    {
        /// <summary>
        /// The protector is ignored, so no tokens are made or checked, unlike the library.
        /// </summary>
        public DataProtectorTokenProvider(IDataProtector protector)
        {
        }
    }

    /// <summary>
    /// Makes one T per request and keeps it in the OWIN environment; disposes it as the reply
    /// leaves.
    /// </summary>
    public class PerOwinContextMiddleware<T> : OwinMiddleware where T : class
    {
        private readonly Func<IdentityFactoryOptions<T>, IOwinContext, T> create;

        public PerOwinContextMiddleware(Func<IdentityFactoryOptions<T>, IOwinContext, T> create)
        {
            this.create = create;
        }

        public override Task<bool> InvokeAsync(IOwinContext context)
        {
            // The options passed to the callback never carry a DataProtectionProvider, while the
            // library fills it from the app's data-protection provider.
            context.Environment[OwinContextExtensions.Key<T>()] = create(new IdentityFactoryOptions<T>(), context);
            return Task.FromResult(false);
        }

        public override void ApplyResponse(IOwinContext context)
        {
            IDisposable disposable = context.Get<T>() as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }

    public static class OwinContextExtensions
    {
        public static string Key<T>()
        {
            return "AspNet.Identity.Owin:" + typeof(T).AssemblyQualifiedName;
        }

        public static T Get<T>(this IOwinContext context)
        {
            object value;
            return context.Environment.TryGetValue(Key<T>(), out value) ? (T)value : default(T);
        }

        public static TManager GetUserManager<TManager>(this IOwinContext context)
        {
            return context.Get<TManager>();
        }
    }
}

namespace Owin
{
    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class
        {
            return app.CreatePerOwinContext<T>((options, context) => createCallback());
        }

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class
        {
            return app.Use(new PerOwinContextMiddleware<T>(createCallback));
        }

        public static void UseExternalSignInCookie(this IAppBuilder app, string externalAuthenticationType)
        {
            app.UseCookieAuthentication(new CookieAuthenticationOptions
            {
                AuthenticationType = externalAuthenticationType,
                AuthenticationMode = AuthenticationMode.Passive,
                ExpireTimeSpan = TimeSpan.FromMinutes(5)
            });
        }
    }
}
