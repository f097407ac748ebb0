
namespace PrivaVia.Product.F2.Common.Artifacts.Interfaces
{
    /// <summary>
    /// Manages uploaded application versions. Uploads and downloads travel as zip data, and state
    /// changes follow ArtifactAction.
    /// </summary>
    public interface IArtifactsService
    {        /// <summary>
             /// Uploads an artifact (application version)
             /// </summary>
             /// <param name="args">Zip file data</param>
             /// <returns>Setup result</returns>
        UploadArtifactResult UploadArtifact(UploadArtifactArgs args);

        /// <summary>
        /// Gets all artifact versions
        /// </summary>
        /// <returns>Artifact collection</returns>
        GetArtifactsOverviewResult GetArtifactsOverview();

        /// <summary>
        /// Gets upload history of a specific artifact
        /// </summary>
        /// <param name="args">Artifact Name</param>
        /// <returns>Upload history</returns>
        GetArtifactUploadHistoryResult GetArtifactUploadHistory(GetArtifactUploadHistoryArgs args);

        /// <summary>
        /// Changes the state of an artifact (Activation, Deactivation, Setting another active version)
        /// </summary>
        /// <param name="args">The artifact name</param>
        ChangeArtifactStateResult ChangeArtifactState(ChangeArtifactStateArgs args);

        /// <summary>
        /// Downloads an artifact as a zip file
        /// </summary>
        DownloadArtifactResult DownloadArtifact(DownloadArtifactArgs args);

        /// <summary>
        /// Downloads an Artifact as a zip file
        /// </summary>
        DownloadTgGeneratorTemplateResult DownloadTgGeneratorTemplate();
    }
}
