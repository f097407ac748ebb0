namespace PrivaVia.Product.F2.Common.Templates;


/// <summary>
///     Service contract for the administration of phrase libraries
/// </summary>
public interface IPhraseAdministrationService
{
    /// <summary>
    ///     Gets a list with all phraselibrary phrases definitions in the archive
    /// </summary>
    /// <returns>List of all phraselibrary phrase definitions in the archive</returns>
    PhraseDefinitionListDTO GetPhraseDefinitions();

    /// <summary>
    ///     Gets the information about the specified libraryphrase definition.
    /// </summary>
    /// <returns>The specified <see cref="PhraseDefinitionWithVersionInfoDTO" /> object</returns>
    /// <param name="args">What phrase to get the information about. </param>
    PhraseDefinitionWithVersionInfoDTO GetPhraseDefinition(GetPhraseDefinitionArgs args);

    /// <summary>
    ///     Creates a new libraryphrase phrase from an uploaded phrase file.
    /// </summary>
    /// <returns>The <see cref="PhraseDefinitionDTO" /></returns>
    /// <param name="args">The <see cref="CreateNewPhraseFromUploadedFileArgs" /></param>
    PhraseDefinitionDTO CreateNewPhraseFromUploadedFile(CreateNewPhraseFromUploadedFileArgs args);

    /// <summary>
    ///     Edits metadata of a libraryphrase definition.
    /// </summary>
    /// <returns>A <see cref="PhraseDefinitionDTO" /></returns>
    /// <param name="args">The <see cref="EditPhraseMetadataArgs" /></param>
    PhraseDefinitionDTO EditPhraseMetadata(EditPhraseMetadataArgs args);

    /// <summary>
    ///     Edit metadata of multiple phraselibraries definitions.
    /// </summary>
    /// <returns>A <see cref="EditMultiplePhrasesMetadataResult" /></returns>
    /// <param name="args">The <see cref="EditMultiplePhrasesMetadataArgs" /></param>
    EditMultiplePhrasesMetadataResult EditMultiplePhrasesMetadata(EditMultiplePhrasesMetadataArgs args);


    /// <summary>
    ///     Creates a copy of a libraryphrase phrase.
    /// </summary>
    /// <returns>The <see cref="PhraseDefinitionDTO" /></returns>
    /// <param name="args">The <see cref="CopyPhraseArgs" /></param>
    PhraseDefinitionDTO CopyPhrase(CopyPhraseArgs args);


    /// <summary>
    ///     Deletes the specified libraryphrase definition.
    /// </summary>
    /// <param name="args">The <see cref="DeletePhraseArgs" /></param>
    void DeletePhrase(DeletePhraseArgs args);


    /// <summary>
    ///     Restores the specified version of a libraryphrase definition to a working version.
    /// </summary>
    /// <returns>The <see cref="PhraseDefinitionWithVersionInfoDTO" /></returns>
    /// <param name="args">The <see cref="RestorePreviousVersionArgs" /></param>
    PhraseDefinitionWithVersionInfoDTO RestorePreviousVersion(RestorePreviousVersionArgs args);

    /// <summary>
    ///     Imports phrases from an uploaded libraryphrase definition file.
    /// </summary>
    /// <returns>The <see cref="ImportPhrasesFromUploadedFileResult" />.</returns>
    /// <param name="args">The <see cref="ImportPhrasesFromUploadedFileArgs" />.</param>
    ImportPhrasesFromUploadedFileResult ImportPhrasesFromUploadedFile(ImportPhrasesFromUploadedFileArgs args);

    /// <summary>
    ///     Find phrases officeTags definitions inside a uploaded phrase file
    /// </summary>
    /// <returns>The <see cref="FindPhraseDefinitionsInFileResult" />.</returns>
    /// <param name="args">The <see cref="FindPhraseDefinitionsInFileArgs" />.</param>
    FindPhraseDefinitionsInFileResult FindPhraseDefinitionsInFile(FindPhraseDefinitionsInFileArgs args);

    /// <summary>
    ///     Exports an phrase definition
    /// </summary>
    /// <param name="args">The <see cref="ExportPhrasesArgs" />.</param>
    ExportPhrasesResult ExportPhrases(ExportPhrasesArgs args);
}
