/*
 * Exposes a COM-visible object whose Inv and Close calls forward to the wrapped CooHtmlEditor,
 * with the inherited wb field pointed at that editor's HtmlEditor.
 */
using System.Runtime.InteropServices;

namespace CyvaVel.WcfClient.ClientCore
{
    [ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class CooHtmlEditorScriptingHelper : BaseScriptingHelper
    {

    	#region Fields - private

    	private CooHtmlEditor mExternalWPF;


    	#endregion

    	#region Ctor

    	public CooHtmlEditorScriptingHelper(CooHtmlEditor c)
        {
            this.mExternalWPF = c;
            // wb comes from BaseScriptingHelper and is set to the editor's own HtmlEditor.
            this.wb = c.HtmlEditor;
        } 

    	#endregion

		#region Other Methods

		public void Inv(string jsscript)
        {
            // The string goes to SetContent unchanged.
            mExternalWPF.SetContent(jsscript);
        }


        public void Close()
        {
            mExternalWPF.Close();
        } 

        #endregion
    }
}
