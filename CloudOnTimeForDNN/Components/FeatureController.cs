/*
 * Declares an empty controller class with no members, so it adds no behavior of its own to the
 * module.
 */
using DotNetNuke.Entities.Modules;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Data;

namespace VelsaLia.Modules.CloudOnTimeForDNN.Components
{
    public class FeatureController
    {
    }
}
