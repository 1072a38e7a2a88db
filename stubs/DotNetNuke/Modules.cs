// Stand-in for DNN's module base classes and module settings (DotNetNuke.Entities.Modules,
// DotNetNuke.Services.Exceptions): a module's settings are the rows of TabModuleSettings for its TabModuleId,
// which the host page sets.
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Modules
{
    public class PortalModuleBase : UserControl
    {
        Hashtable settings;

        public int TabModuleId { get; set; }

        public Hashtable Settings
        {
            get
            {
                if (settings == null)
                {
                    settings = new Hashtable();
                    // Only tab-module rows are read, once per control; DNN's Settings also merges
                    // in the module's own ModuleSettings.
                    foreach (var row in Database.Query("SELECT SettingName, SettingValue FROM TabModuleSettings WHERE TabModuleID = @0", TabModuleId))
                        settings[row[0]] = row[1];
                }
                return settings;
            }
        }
    }

    public class ModuleSettingsBase : PortalModuleBase
    {
        public Hashtable TabModuleSettings { get { return Settings; } }

        public virtual void LoadSettings() { }

        public virtual void UpdateSettings() { }
    }

    public class ModuleController
    {
        public void UpdateTabModuleSetting(int tabModuleId, string settingName, string settingValue)
        {
            Database.Execute("INSERT INTO TabModuleSettings (TabModuleID, SettingName, SettingValue) VALUES (@0, @1, @2) " +
                "ON CONFLICT (TabModuleID, SettingName) DO UPDATE SET SettingValue = @2", tabModuleId, settingName, settingValue);
        }
    }
}

namespace DotNetNuke.Entities.Modules.Actions
{
    public interface IActionable
    {
        ModuleActionCollection ModuleActions { get; }
    }

    public class ModuleActionCollection : CollectionBase { }
}

namespace DotNetNuke.Services.Exceptions
{
    public class Exceptions
    {
        // Shows the error in place of the module, as DNN does.
        public static void ProcessModuleLoadException(Control ctrl, Exception exc)
        {
            // The exception is only shown and not logged; DNN also writes it to its event log.
            ctrl.Controls.Add(new LiteralControl("<div class=\"dnnFormMessage dnnFormWarning\">" + HttpUtility.HtmlEncode(exc.Message) + "</div>"));
        }
    }
}
