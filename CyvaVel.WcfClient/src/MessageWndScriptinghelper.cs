using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// Scripting object of MessageWindow's page: the template's send button calls
    /// window.external.Val(content, feedback).
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class MessageWndScriptinghelper : BaseScriptingHelper
    {
        private MessageWindow mExternalWPF;

        public MessageWndScriptinghelper(MessageWindow c)
        {
            mExternalWPF = c;
            wb = c.mContent;
        }

        public void Val(string content, string feedback)
        {
            mExternalWPF.Val(content, feedback);
        }
    }
}
