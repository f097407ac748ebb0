using System;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Handler for changes to template documents
    /// </summary>
    public delegate void TemplateDocsChangedEventHandler(object sender, EventArgs e);
}
