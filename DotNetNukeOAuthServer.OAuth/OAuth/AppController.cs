/*
 * Loads an App by client ID from the OAuthApps table. Select is virtual so a subclass can source
 * apps elsewhere, as DnnAppController does from module settings.
 */
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;

namespace DotNetNukeOAuthServer.OAuth
{
    public class AppController
    {
        public virtual App Select(string clientId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<App>();
                // Returns null when no row matches, which OAuthServer reports as an unknown
                // client.
                return rep.Find("WHERE ClientID = @0", clientId).FirstOrDefault();
            }
        }

        private static App _testApp = new App
        {
            ClientID = "app1",
            ClientSecret = "secret1",
            RedirectUri = "http://localhost:52579/appservices/saas/dnn",
            AllowedScopesCSV = "profile,email",
            AllowedTokensCSV = "Portal:Description,Portal:PortalName,User:FirstName,User:Email"
        };
    }
}
