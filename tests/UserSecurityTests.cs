/*
 * Posts logins to api/UserSecurity for one shared location. The tests check the status and
 * message, the two AuditWeb rows written per user, and the UserDetails attempt counter and lock
 * time. The static field initializer makes the location before the static constructor body runs.
 * That body then rewrites the SECURITY and DEVICEUTILIZATION INI settings, so the lock lasts 7
 * minutes and device use is recorded, before any test runs.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BrateVex.Tests
{
    public class UserSecurityTests
    {
        private static readonly string Loc = Site.AddLocation();

        static UserSecurityTests()
        {
            Site.Query(Site.Store, "DELETE FROM INISetting WHERE INIHead IN ('SECURITY', 'DEVICEUTILIZATION')");
            Site.Query(Site.Store, "INSERT INTO INISetting VALUES ('SECURITY', 'FIVEWRONGPWDRESETMINUTES', '7'), ('DEVICEUTILIZATION', 'ANALYSEDEVICEUTILIZATION', 'Y')");
        }

        private static string AddUser(string pwd, bool inactive = false, bool firstLogin = false, int attempts = 0, DateTime? lockTime = null)
        {
            string user = Site.Unique("U");
            // The stored password is HMAC-SHA256 with an empty key over the ASCII password, as 64
            // lower-case hex characters with no dashes.
            string hash = BitConverter.ToString(new HMACSHA256(new byte[0]).ComputeHash(Encoding.ASCII.GetBytes(pwd))).Replace("-", "").ToLower();
            Site.Query(Site.Store, "INSERT INTO users VALUES (@p0, @p1)", user, hash);
            // Columns in order: user, inactive flag, first-login flag, wrong-attempt count and
            // lock time. A null lockTime is stored as SQL NULL through Site.Query.
            Site.Query(Site.Store, "INSERT INTO UserDetails VALUES (@p0, @p1, @p2, @p3, @p4)", user, inactive, firstLogin, attempts, lockTime);
            return user;
        }

        private static async Task<Reply> Check(string user, string pwd)
        {
            return await Site.Post("api/UserSecurity", new { LocCode = Loc, UserId = user, Pwd = pwd, Devicename = "HHT-9", Modulename = "Pick", ModuleCode = 4 });
        }

        private static void AssertReply(Reply reply, int status, string message, string user, string audit)
        {
            Assert.Equal(status, (int)reply.Json["status"]);
            // StartsWith lets lock messages carry a time after the checked text. An expected ""
            // accepts any message.
            Assert.StartsWith(message, (string)reply.Json["message"]);
            var particulars = Site.Query(Site.Store, "SELECT Particulars FROM AuditWeb WHERE UserId = @p0", user).Select(r => (string)r[0]);
            // Exactly two rows, in this order: the module name with "_Initial Request", then the
            // module name with "_" and the outcome text.
            Assert.Equal(new[] { "Pick_Initial Request", "Pick_" + audit }, particulars);
        }

        private static object Details(string user, string column)
        {
            // Reads the first column of the first row; the column name is inserted into the SQL
            // text.
            return Site.Query(Site.Store, "SELECT " + column + " FROM UserDetails WHERE userid = @p0", user)[0][0];
        }

        [Fact]
        public async Task ValidLoginResetsAttemptsAndRecordsDeviceUse()
        {
            string user = AddUser("pw-1", attempts: 3);

            AssertReply(await Check(user, "pw-1"), 0, "", user, "Valid User");
            // A valid login resets the count from 3 to 0.
            Assert.Equal(0, Details(user, "PWDNoOfAttmptCount"));
            var use = Site.Query(Site.Store, "SELECT ModuleCode, DeviceName FROM ModulewiseHourlyData WHERE UserId = @p0", user);
            // One hourly row with the posted module code 4 and device name.
            Assert.Equal(new object[] { 4, "HHT-9" }, Assert.Single(use));
        }

        [Fact]
        public async Task EachRefusalAnswersWithItsMessageAndAudit()
        {
            string unknown = Site.Unique("U"), inactive = AddUser("pw", inactive: true);
            // locked has a lock time an hour ahead, so it is refused with the right password.
            string locked = AddUser("pw", lockTime: DateTime.Now.AddHours(1)), wrong = AddUser("pw", attempts: 1);
            string firstRight = AddUser("pw", firstLogin: true), firstWrong = AddUser("pw", firstLogin: true);

            AssertReply(await Check(unknown, "pw"), -1, "Invalid UserId", unknown, "Invalid UserId");
            AssertReply(await Check(inactive, "pw"), -1, "User is Inactive", inactive, "Inactive UserId");
            // The audit text ends with the stored lock time, read back and formatted as
            // dd-MMM-yyyy HH:mm:ss.
            AssertReply(await Check(locked, "pw"), -1, "Your account has been locked due to 5 failed login attempts.", locked, "U Attempts more then 5 wrong Credintials.wait -: " + ((DateTime)Details(locked, "PWDlockTime")).ToString("dd-MMM-yyyy HH:mm:ss"));
            AssertReply(await Check(firstRight, "pw"), 130, "User need to change password...!!!", firstRight, "User need to change password");
            AssertReply(await Check(firstWrong, "other"), -1, "Invalid password", firstWrong, "First Time Login-Invalid password");
            // A wrong password on first login also raises the count, from 0 to 1.
            Assert.Equal(1, Details(firstWrong, "PWDNoOfAttmptCount"));
            AssertReply(await Check(wrong, "other"), -1, "Invalid password", wrong, "Invalid password");
            // An ordinary wrong password raises the count from 1 to 2.
            Assert.Equal(2, Details(wrong, "PWDNoOfAttmptCount"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task FiveWrongAttemptsLockForTheIniMinutes(bool firstLogin)
        {
            // Starting at 5 wrong attempts, even the right password "pw" ends in a lock.
            string user = AddUser("pw", firstLogin: firstLogin, attempts: 5);

            Reply reply = await Check(user, "pw");

            DateTime lockTime = (DateTime)Details(user, "PWDlockTime");
            // The lock is 7 minutes from the INI setting; the 6 to 8 minute window allows for the
            // time the request takes.
            Assert.InRange(lockTime, DateTime.Now.AddMinutes(6), DateTime.Now.AddMinutes(8));
            // The attempt count goes back to 0 once the lock is set.
            Assert.Equal(0, Details(user, "PWDNoOfAttmptCount"));
            AssertReply(reply, -1, "Your account has been locked due to 5 failed login attempts. Please wait till " + lockTime.ToString("dd-MMM-yyyy HH:mm:ss"),
                user, "U are Attempts 5 wrong Credintials.Should wait until : " + lockTime.ToString("dd-MMM-yyyy HH:mm:ss"));
        }
    }
}
