// Stand-in for RazorHosting (a Razor template host, not served by any package registry here):
// the folder-host template base and its configuration, as CustomRazorTemplate uses them.
namespace RazorHosting
{
    public class RazorTemplateFolderHost : RazorTemplateBase
    {
        public RazorTemplateFolderHost()
        {
            Request = new RazorRequest();
        }

        /// <summary>Where the running template came from.</summary>
        public RazorRequest Request { get; private set; }

        public virtual void InitializeTemplate(object context, object configurationData)
        {
            Context = context;
        }
    }

    public class RazorRequest
    {
        public string TemplatePath { get; set; }

        public string TemplateRelativePath { get; set; }
    }

    public class RazorFolderHostTemplateConfiguration
    {
        public string TemplatePath { get; set; }

        public string TemplateRelativePath { get; set; }
    }
}
