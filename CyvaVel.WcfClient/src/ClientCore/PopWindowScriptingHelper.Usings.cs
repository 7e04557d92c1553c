using System.Windows;


using System.Drawing.Imaging;

using DocumentFormat.OpenXml.Wordprocessing;

using CyvaVel.WcfClient.ClientCore;
using System.Data.SqlClient;

using System.Net.NetworkInformation;
using System.ServiceModel;

using Microsoft.Win32;
using System.Windows.Controls;
using System.Security.Principal;
using CyvaVel.WcfCommon.DTO;
using System.Security.Permissions;

namespace CyvaVel.WcfClient.ClientCore
{
    public partial class PopWindowScriptingHelper : BaseScriptingHelper
    {
       
    }
}
