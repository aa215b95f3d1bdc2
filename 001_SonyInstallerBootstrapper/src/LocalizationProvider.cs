using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// UI strings by WiX-UI id, and the embedded legal documents for the user's language.
    /// </summary>
    public static class LocalizationProvider
    {
        private const string AssetPrefix = "Sony.InstallerBootstrapper.EmbeddedAssets.";

        private static ResourceManager strings;

        public static void Initialize()
        {
            strings = new ResourceManager("Sony.InstallerBootstrapper.Localization", typeof(LocalizationProvider).Assembly);
        }

        public static string Get(string id)
        {
            return strings.GetString(id);
        }

        /// <summary>
        /// Two-letter region code of the user, the key of scheme.csv.
        /// </summary>
        public static string RegionCode
        {
            get
            {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
        }

        /// <summary>
        /// Privacy policy (RTF) for the region category and language; the English one where there
        /// is none.
        /// </summary>
        public static Stream GetNewPP(string regionCategory, string language)
        {
            return GetAsset("PP." + regionCategory + "." + language + ".rtf") ?? GetAsset("PP.en.rtf");
        }

        public static Stream GetEulaRtf()
        {
            return GetEula(".rtf");
        }

        public static Stream GetEulaPdf()
        {
            return GetEula(".pdf");
        }

        /// <summary>
        /// The EULA for the UI language, the English one where there is none.
        /// </summary>
        private static Stream GetEula(string extension)
        {
            return GetAsset("EULA." + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + extension) ?? GetAsset("EULA.en" + extension);
        }

        private static Stream GetAsset(string name)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(AssetPrefix + name);
        }
    }
}
