using System.IO;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Finds the HTML templates of agendas and minutes: one file a template, named after it
    /// (AgendaHeader.html, ...), in the AgendaTemplates folder under the template directory. A
    /// meeting forum's own template directory, a folder beneath that one, overrides the files it
    /// holds.
    /// </summary>
    public static class AgendaTemplateHandler
    {
        public static string GetTemplateBaseDirectory()
        {
            return Path.Combine(F2HtmlTemplateHandler.F2TemplateDir, "AgendaTemplates");
        }

        public static string GetTemplatePath(AgendaTemplates template, string templateDirectory = null)
        {
            var fileName = template + ".html";
            if (!string.IsNullOrWhiteSpace(templateDirectory))
            {
                var path = Path.Combine(GetTemplateBaseDirectory(), templateDirectory, fileName);
                if (File.Exists(path))
                    return path;
            }
            return Path.Combine(GetTemplateBaseDirectory(), fileName);
        }
    }
}
