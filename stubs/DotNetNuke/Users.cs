// Stand-in for DNN's users and sign-in (DotNetNuke.Entities.Users, DotNetNuke.Framework, DotNetNuke.Security,
// DotNetNuke.Services.Authentication): users and their roles from DNN's tables; forms authentication carries
// the signed-in user's name.
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public int UserID { get; set; } = -1;
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public int PortalID { get; set; }
        public string[] Roles { get; set; }
    }

    public interface IUserController
    {
        UserInfo GetCurrentUserInfo();
        UserInfo GetUserById(int portalId, int userId);
    }

    public class UserController : IUserController
    {
        public UserInfo GetCurrentUserInfo()
        {
            var context = HttpContext.Current;
            if (!context.Request.IsAuthenticated)
                return new UserInfo();
            return GetUser(PortalSettings.Current.PortalId, "Username = @0", context.User.Identity.Name) ?? new UserInfo();
        }

        public UserInfo GetUserById(int portalId, int userId)
        {
            return GetUser(portalId, "UserID = @0", userId);
        }

        static UserInfo GetUser(int portalId, string condition, object value)
        {
            // Users are matched across the whole table, and portalId only filters roles and fills
            // PortalID; DNN looks users up within the given portal.
            var row = Database.Query("SELECT UserID, Username, FirstName, LastName, DisplayName, Email FROM Users WHERE " + condition, value).FirstOrDefault();
            if (row == null)
                return null;
            return new UserInfo
            {
                UserID = (int)row[0], Username = (string)row[1], FirstName = row[2] as string, LastName = row[3] as string,
                DisplayName = row[4] as string, Email = row[5] as string, PortalID = portalId,
                Roles = Database.Query("SELECT r.RoleName FROM UserRoles u JOIN Roles r ON r.RoleID = u.RoleID WHERE u.UserID = @0 AND r.PortalID = @1 ORDER BY r.RoleID",
                    row[0], portalId).Select(r => (string)r[0]).ToArray()
            };
        }

        public static void UserLogin(int portalId, UserInfo user, string portalName, string ip, bool createPersistentCookie)
        {
            // Only the forms cookie is set; DNN also records the login, including the IP address.
            FormsAuthentication.SetAuthCookie(user.Username, createPersistentCookie);
        }
    }
}

namespace DotNetNuke.Framework
{
    public abstract class ServiceLocator<TContract, TSelf> where TSelf : TContract, new()
    {
        /// <summary>
        /// There is one instance per process and no way to replace it; DNN's ServiceLocator lets
        /// tests set their own.
        /// </summary>
        static readonly Lazy<TContract> instance = new Lazy<TContract>(() => new TSelf());

        public static TContract Instance { get { return instance.Value; } }
    }
}

namespace DotNetNuke.Security
{
    public class PortalSecurity
    {
        public void SignOut()
        {
            FormsAuthentication.SignOut();
        }
    }
}

namespace DotNetNuke.Services.Authentication
{
    public abstract class AuthenticationLoginBase
    {
        public static string GetIPAddress()
        {
            return HttpContext.Current.Request.UserHostAddress;
        }
    }
}
