/*
 * Exposes a COM-visible helper that lets browser script call Reply, which passes a script string
 * to the owning ReplyWindow's SetContent, or Close, which closes that window.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace CyvaVel.WcfClient.ClientCore
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ReplyWndScriptingHelper : BaseScriptingHelper
    {
        private ReplyWindow mExternalWPF;

        public ReplyWndScriptingHelper(ReplyWindow c)
        {
            mExternalWPF = c;
            // The inherited wb field is pointed at the window's mContent.
            wb = c.mContent;
        }

        public void Reply(string jsscript)
        {
            mExternalWPF.SetContent(jsscript);
        }

        public void Close()
        {
            mExternalWPF.Close();
        }
    }
}
