// Stand-in for DNN's provider configuration and utilities (DotNetNuke.Framework.Providers,
// DotNetNuke.Common.Utilities): the <dotnetnuke> section of the host's web.config, read as DNN reads it.
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Web;
using System.Xml;
using DotNetNuke.Framework.Providers;

namespace DotNetNuke.Framework.Providers
{
    public class Provider
    {
        public Provider(XmlAttributeCollection attributes)
        {
            Attributes = new NameValueCollection();
            foreach (XmlAttribute attribute in attributes)
                Attributes.Add(attribute.Name, attribute.Value);
        }

        /// <summary>
        /// Only the raw attributes are kept; DNN's Provider also exposes Name and Type.
        /// </summary>
        public NameValueCollection Attributes { get; private set; }
    }

    public class ProviderConfiguration
    {
        public string DefaultProvider { get; internal set; }

        public Hashtable Providers { get; } = new Hashtable();

        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
        }
    }

    // Named in web.config as the handler of the <dotnetnuke><data> section.
    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            var configuration = new ProviderConfiguration { DefaultProvider = section.Attributes["defaultProvider"].Value };
            foreach (XmlNode provider in section.SelectNodes("providers/add"))
                configuration.Providers[provider.Attributes["name"].Value] = new Provider(provider.Attributes);
            return configuration;
        }
    }
}

namespace DotNetNuke.Common.Utilities
{
    public class Config
    {
        public static string GetConnectionString()
        {
            var configuration = ProviderConfiguration.GetProviderConfiguration("data");
            var provider = (Provider)configuration.Providers[configuration.DefaultProvider];
            // Only connectionStrings is consulted; DNN's version falls back to an appSettings
            // entry of the same name.
            return ConfigurationManager.ConnectionStrings[provider.Attributes["connectionStringName"]].ConnectionString;
        }
    }

    public class DataCache
    {
        public static void SetCache(string cacheKey, object objObject)
        {
            HttpRuntime.Cache.Insert(cacheKey, objObject);
        }
    }

    public class Null
    {
        public static object GetNull(object objField, object objDBNull)
        {
            // Only a C# null counts here; DNN's GetNull also treats its sentinel values, such as
            // -1 for an integer, as null.
            return objField ?? objDBNull;
        }
    }
}
