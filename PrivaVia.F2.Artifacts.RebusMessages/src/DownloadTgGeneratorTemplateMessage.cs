namespace PrivaVia.F2.Artifacts.RebusMessages
{
    /// <summary>
    /// Message for the rebus communication between the artifacts
    /// </summary>
    public class DownloadTgGeneratorTemplateMessage : ArtifactSharedMessageInfo
    {
    }
}
