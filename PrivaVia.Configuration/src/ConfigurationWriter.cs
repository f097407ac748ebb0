/*
 * Builds one project's configuration file from the repository's active items for a server and
 * project. Before writing, it copies any existing file to a timestamped backup. The document holds
 * a header comment and a configuration root: optional configSections declarations, an appSettings
 * block, and the raw XML of each section. The appSettings block lists the connection string first,
 * then project settings and then common settings, each group under a banner comment. Blank lines
 * come from empty placeholder elements whose serialized text is removed, and comments are
 * re-indented to their depth. Items named in the ignored set are left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PrivaVia.Configuration.Domain;
using PrivaVia.Configuration.Repository;
using PrivaVia.Log;

namespace PrivaVia.Configuration {
  public class ConfigurationWriter {
    private static ILog _logger = LogManager.GetLogger(typeof(ConfigurationWriter));

    private const int _indent = 2;
    private const char _indentChar = ' ';
    /// <summary>
    /// Each blank line is written as an empty element with this name, and its text is removed after
    /// serialization.
    /// </summary>
    private const string _blanklineplaceholder = "blanklinehere";

    private string _targetFilePath;
    private string _connectionString;
    private string _server;
    private string _project;
    private ConfigurationRepository _respository;

    private ISet<string> _ignoredItems;

    public ConfigurationWriter(string targetFilePath, string connectionString, string server, string project, ISet<string> ignoredItems) {
      _targetFilePath = targetFilePath;
      _connectionString = connectionString;
      _server = server;
      _project = project;
      // A null ignored set is treated as empty, so every item is included.
      _ignoredItems = ignoredItems ?? new HashSet<string>();

      _respository = new ConfigurationRepository();
    }


    public void WriteConfigurationFile() {
      // The backup is taken before the document is built, so it exists even if building or writing
      // throws afterwards.
      BackupExistingFile();
      XDocument document = BuildXmlDocument();
      WriteDocument(document);
    }

    private void BackupExistingFile() {
      if(File.Exists(_targetFilePath)) {
        string backupFilePath = GetBackupFilePath();
        _logger.DebugFormat("  * Creating backup copy ({0})", Path.GetFileName(backupFilePath));
        File.Copy(_targetFilePath, backupFilePath);
      }
    }

    private string GetBackupFilePath() {
      // ChangeExtension replaces ".config", so "App.config" becomes "App.backup-<ticks>.config",
      // with ticks taken from the current time.
      return Path.ChangeExtension(_targetFilePath, string.Format(".backup-{0}.config", DateTime.Now.Ticks));
    }

    private void WriteDocument(XDocument document) {
      // The document is serialized to memory first, so the placeholder text can be stripped before
      // the file is written.
      var memoryStream = new MemoryStream();
      var settings = new XmlWriterSettings() { Indent = true, IndentChars = new string(_indentChar, _indent), Encoding = Encoding.UTF8 };
      using (XmlWriter writer = XmlWriter.Create(memoryStream, settings)) {
        document.WriteTo(writer);
      }

      string result = Encoding.UTF8.GetString(memoryStream.ToArray());
      string blankLinePlaceholder = string.Format("<{0} />", _blanklineplaceholder);

      // Only the exact "<blanklinehere />" text is removed. The line break and indentation around
      // it stay, which leaves a line with nothing else on it.
      result = result.Replace(blankLinePlaceholder, string.Empty);

      File.WriteAllText(_targetFilePath, result);
    }

    private XDocument BuildXmlDocument() {
      return new XDocument(
        new XDeclaration("1.0", "UTF-8", null),
      BuildHeaderComment(),
      BuildConfigurationElement()
      );
    }

    private XElement BuildConfigurationElement() {
      var root = new XElement("configuration");

      var sections = _respository.GetActiveConfigurationItems<ConfigurationSection>(_server, _project).Where(ShouldIncludeItem);
      var allAppSettings = _respository.GetActiveConfigurationItems<ConfigurationAppSetting>(_server, _project).Where(ShouldIncludeItem);
      // A non-empty ProjectName marks a project-specific setting. A null or empty name makes the
      // setting common to all projects.
      var projectAppSettings = allAppSettings.Where(s => !string.IsNullOrEmpty(s.ProjectName));
      var commonAppSettings = allAppSettings.Where(s => string.IsNullOrEmpty(s.ProjectName));

      XElement configSectionsDeclarations = BuildConfigSectionDeclarations(sections);
      // The configSections element is added only when some section asks for a declaration, and it
      // goes first under the root, as the .NET configuration system requires.
      if(configSectionsDeclarations != null) {
        root.Add(configSectionsDeclarations);
        root.Add(BuildBlankLineElement());
      }

      root.Add(
        BuildAppSettings(projectAppSettings, commonAppSettings),
        BuildBlankLineElement(),
        BuildConfigSections(sections)
        );

      // This runs after the whole tree is built, because the indent depends on each comment's
      // final ancestors. The header comment sits outside root and is not re-indented.
      FormatComments(root);
      return root;
    }

    private bool ShouldIncludeItem<T>(T item) where T : ConfigurationBase {
      return !_ignoredItems.Contains(item.Name);
    }

    private void FormatComments(XElement root) {
      foreach(XComment comment in root.DescendantNodes().OfType<XComment>()) {
        // Example: a comment inside appSettings has 2 ancestors (appSettings, configuration). That
        // gives 2*2 + 5 = 9 spaces, so its continuation lines line up under the text after "<!--
        // ".
        int nestingLevel = comment.Ancestors().Count();
        int count = _indent * nestingLevel + "<!-- ".Length;
        comment.Value = Indent(comment.Value, count);
      }
    }

    private string Indent(string str, int count) {
      // Only Environment.NewLine breaks get indented. Text with other line endings is left as it
      // is.
      return str.Replace(Environment.NewLine, Environment.NewLine + new string(' ', count));
    }

    private IEnumerable<object> BuildConfigSections(IEnumerable<ConfigurationSection> sections) {
      foreach(var section in sections) {
      if(!string.IsNullOrEmpty(section.Description))
        yield return new XComment(BuildCommentForSetting(section));
      yield return BuildConfigSection(section);
      yield return BuildBlankLineElement();
      }
    }

    private XElement BuildConfigSection(ConfigurationSection section) {
      // The stored XML is parsed as is, and a malformed value throws here, after the backup has
      // been made.
      return XElement.Parse(section.Xml);
    }

    private XElement BuildAppSettings(
      IEnumerable<ConfigurationAppSetting> projectSettings,
      IEnumerable<ConfigurationAppSetting> commonSettings) {
      var appSettings = new XElement("appSettings");
      IEnumerable<ConfigurationAppSetting> standardSettings = GetStandardAppSettings();
      // Each child is itself a sequence, and XElement.Add flattens nested sequences. ToArray runs
      // the iterators once, in the order standard, project, common.
      IEnumerable<object> children = BuildAppSettingsChildren(standardSettings, commonSettings, projectSettings);

      appSettings.Add(children.ToArray());
      return appSettings;
    }

    private IEnumerable<object> BuildAppSettingsChildren(IEnumerable<ConfigurationAppSetting> standardSettings,
                                              IEnumerable<ConfigurationAppSetting> commonSettings,
                                              IEnumerable<ConfigurationAppSetting> projectSettings) {
      yield return BuildAppSettingElements(standardSettings);
      yield return BuildNoticableHeader(string.Format("Settings for {0}", _project));
      yield return BuildAppSettingElements(projectSettings);
      yield return BuildNoticableHeader("Common settings");
      yield return BuildAppSettingElements(commonSettings);
    }

    private static XComment BuildComment(string comment) {
      // The padding spaces make the comment render as "<!-- text -->".
      return new XComment(string.Format(" {0} ", comment));
    }

    private static XComment BuildCommentForSetting(ConfigurationBase setting) {
      return BuildComment(setting.Description);
    }

    private IEnumerable<ConfigurationAppSetting> GetStandardAppSettings() {
      // The description is the masked comment from AppSettingReader. When decryption fails it is
      // empty, and BuildAppSettingElements then writes no comment above the setting.
      yield return
        new ConfigurationAppSetting(
          "connectionString",
          _connectionString,
          AppSettingReader.GetConnectionStringComment(_connectionString),
          version: null,
          projectName: null,
          active: true
          );
    }

    private XElement BuildAppSetting(ConfigurationAppSetting setting) {
      return new XElement("add",
        new XAttribute("key", setting.Name),
        new XAttribute("value", setting.Value)
        );
    }

    private IEnumerable<object> BuildAppSettingElements(IEnumerable<ConfigurationAppSetting> settings) {
      foreach(ConfigurationAppSetting setting in settings) {
        if(!string.IsNullOrEmpty(setting.Description))
          yield return BuildCommentForSetting(setting);

        yield return BuildAppSetting(setting);
        yield return BuildBlankLineElement();
      }
    }

    private IEnumerable<object> BuildNoticableHeader(string message) {
      string line = new string('#', 67);
      yield return BuildComment(line);
      // The message is right-padded to 67 characters so it matches the width of the '#' lines. A
      // longer message is not truncated.
      yield return BuildComment(string.Format("{0,-67}", message));
      yield return BuildComment(line);
      yield return BuildBlankLineElement();
    }

    private XElement BuildConfigSectionDeclarations(IEnumerable<ConfigurationSection> sections) {
      // This sequence is lazy, so Any and Select each enumerate the filtered sections.
      IEnumerable<ConfigurationSection> sectionsToDeclare = sections.Where(section => section.IncludeDeclaration);

      if(!sectionsToDeclare.Any())
        return null;

      XElement root = new XElement("configSections");
      root.Add(
        sectionsToDeclare.Select(section => BuildConfigSectionDeclaration(section)).ToArray()
        );

      return root;
    }

    private XElement BuildBlankLineElement() {
      return new XElement(_blanklineplaceholder);
    }


    private XElement BuildConfigSectionDeclaration(ConfigurationSection section) {
      return new XElement("section",
        new XAttribute("name", section.Name),
        new XAttribute("type", section.DeclarationTypeName)
        );
    }

    private XComment BuildHeaderComment() {
      // The leading and trailing line breaks put the header text on its own lines between "<!--"
      // and "-->".
      return new XComment(string.Format(
        "\r\nTHIS CONFIGURATION FILE WAS GENERATED BY A TOOL ;) \r\n"
        + "Changes will be overwritten.\r\n\r\n"
        + "Project name: {0}\r\n",
        _project
        ));
    }
  }
}
