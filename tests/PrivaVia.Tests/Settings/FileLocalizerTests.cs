/*
 * Builds a dictionary folder under the temp path, with a root dict.txt and an "en" folder that
 * holds its own dictionary and details file. It checks lookup, trimming, #-suffixed keys,
 * formatting, per-language lookup, extraction of unknown texts, and LazyLocalizedString through
 * FileLocalizer.Default. The folder and Default are cleaned up in finally.
 */
using System.Collections.Specialized;
using System.IO;
using System.Text;
using PrivaVia.Localization;
using PrivaVia.Utility;
using PrivaVia.Utility.Localization.Models;
using Xunit;

namespace PrivaVia.Tests.Settings
{
    [Collection("AppSettingsProvider")]
    public class FileLocalizerTests
    {
        [Fact]
        public void Texts_are_translated_from_the_dictionary_files_and_missing_ones_extracted()
        {
            AppSettingsProvider.Initialize(new NameValueCollection());
            // A fresh folder for each run, so parallel or earlier runs cannot leave dictionary
            // files in the way.
            string root = Path.Combine(Path.GetTempPath(), "localizer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "en"));
            try
            {
                // One tab-separated source and translation per line, with a "#" comment line
                // first.
                File.WriteAllText(Path.Combine(root, "dict.txt"), "# Danish\nSave\tGem\nOpen#menu\tÅbn\nSaved {0} files\tGemte {0} filer\n", Encoding.Default);
                File.WriteAllText(Path.Combine(root, "en", "dict.txt"), "Save\tStore\n", Encoding.Default);
                File.WriteAllText(Path.Combine(root, "en", "dict-details.xml"), "<Dictionary><LanguageName>English</LanguageName><LanguageCode>en</LanguageCode></Dictionary>");

                var localizer = new FileLocalizer(root);
                // The key is trimmed before lookup, so " Save " finds "Gem".
                Assert.Equal("Gem", localizer.Localize(" Save "));
                Assert.Equal("Åbn", localizer.Localize("Open#menu"));
                // An unknown key comes back without its "#menu" suffix, and the full key is
                // written to extract.txt as UNKNOWN.
                Assert.Equal("Close", localizer.Localize("Close#menu"));
                // The arguments are filled into the translated text: "Gemte {0} filer" with 3
                // gives "Gemte 3 filer".
                Assert.Equal("Gemte 3 filer", localizer.Localize("Saved {0} files", 3));
                // The "en" folder's dictionary is used instead of the root one.
                Assert.Equal("Store", localizer.LocalizeToLanguage(new LanguageIdentifier { Id = "en" }, "Save"));
                Assert.Contains("Close#menu\tUNKNOWN", File.ReadAllText(Path.Combine(root, "extract.txt")));

                FileLocalizer.Default = localizer;
                // The cast to string localizes through FileLocalizer.Default, which is why Default
                // is set just before it.
                Assert.Equal("Gemte 2 filer", (string)LazyLocalizedString.New("Saved {0} files", 2));
            }
            finally
            {
                // Default is static, so it is reset to keep the deleted folder from leaking into
                // other tests.
                FileLocalizer.Default = null;
                Directory.Delete(root, true);
            }
        }
    }
}
