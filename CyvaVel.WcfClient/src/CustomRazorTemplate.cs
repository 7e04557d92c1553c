/*
 * Razor folder-host template that, when it is initialized, keeps the list model and the folder
 * configuration and copies the configuration's template paths onto the current request.
 */
using RazorHosting;
using System.Windows;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
namespace CyvaVel.WcfClient
{
    public class CustomRazorTemplate : RazorTemplateFolderHost
    {
        ListContext Model;
        RazorFolderHostTemplateConfiguration Config;

        public override void InitializeTemplate(object context, object configurationData)
        {
            Model = Context as ListContext;
            Config = configurationData as RazorFolderHostTemplateConfiguration;
            var Config2 = configurationData as RazorFolderHostTemplateConfiguration;
            // If configurationData is not a RazorFolderHostTemplateConfiguration, Config2 is null
            // and this line throws.
            Request.TemplatePath = Config2.TemplatePath;
            Request.TemplateRelativePath = Config2.TemplateRelativePath;
        }
    }
}
