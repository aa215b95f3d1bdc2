/*
 * Checks LocalizationProvider against the strings and assets embedded in the bootstrapper
 * assembly, reading each stream as ASCII text to compare its start or its whole content.
 */
using System.IO;
using System.Text;
using Sony.InstallerBootstrapper;
using Xunit;

namespace Security.Tests
{
    public class LocalizationProviderTests
    {
        private const string Assets = "Sony.InstallerBootstrapper.EmbeddedAssets.";

        private static string ReadAll(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void Get_returns_the_string_of_a_wix_ui_id()
        {
            // Get reads a ResourceManager that only Initialize creates, so Initialize must run
            // first.
            LocalizationProvider.Initialize();

            Assert.Equal("Next", LocalizationProvider.Get("WixUINext"));
        }

        [Fact]
        public void GetNewPP_falls_back_to_the_english_policy()
        {
            string english = ReadAll(typeof(LocalizationProvider).Assembly.GetManifestResourceStream(Assets + "PP.en.rtf"));

            // No EU policy in German is embedded, so GetNewPP returns the English RTF.
            string policy = ReadAll(LocalizationProvider.GetNewPP("EU", "de"));

            Assert.StartsWith("{\\rtf1", policy);
            Assert.Equal(english, policy);
        }

        [Fact]
        public void GetEulaPdf_gives_a_pdf()
        {
            Assert.StartsWith("%PDF-", ReadAll(LocalizationProvider.GetEulaPdf()));
        }

        [Theory]
        [InlineData("scheme.csv")]
        [InlineData("PP.USCA.en.pdf")]
        [InlineData("PP.en.pdf")]
        [InlineData("PP.CN.zh.pdf")]
        public void Assets_that_the_wizard_reads_keep_their_manifest_names(string name)
        {
            // GetManifestResourceStream yields null rather than an exception for a missing name,
            // so the names are checked here.
            Assert.NotNull(typeof(LocalizationProvider).Assembly.GetManifestResourceStream(Assets + name));
        }
    }
}
