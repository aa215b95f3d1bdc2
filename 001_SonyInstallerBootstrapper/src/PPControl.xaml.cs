/*
 * Shows the installer's privacy-policy page, with a consent checkbox and a Mixpanel checkbox whose
 * visibility, defaults and Next label depend on a region category. The nested PPRegionManager
 * reads an embedded CSV once, which maps region codes to categories, and then answers questions
 * about each category. Awake asks it about LocalizationProvider.RegionCode and loads the localized
 * RTF policy. It then combines the saved static flags, the region defaults and the view model to
 * decide whether Next is enabled. The click handlers keep the static flags and NextEnabled in step
 * with the checkboxes, and Next passes the Mixpanel choice to the install progress pane as "1" or
 * "0".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Globalization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// Interaction logic for PPControl.xaml
    /// </summary>
    public partial class PPControl : UserControl, IInstallerPane
    {
        // These static variables allow the control to restore the same values if the user navigates away 
        // and then comes back to this page
        static bool PPAccepted = false;
        static bool MixpanelAccepted = false;

        // Determines whether the mixpanel checkbox has to be accepted for the installation to proceed
        static bool RequireMixpanelAccepted = false;

        // Determines the default state of the Privacy Policy Checkbox.
        static bool defaultPrivacyCheck = false;

        /// <summary>
        /// Handlers are attached to Click rather than Checked, so they run only for user clicks and
        /// not for the IsChecked assignments made in Awake.
        /// </summary>
        public PPControl()
        {
            InitializeComponent();
            PPAcceptance.Click += new RoutedEventHandler(PPAcceptance_Click);
            MixpanelAcceptance.Click += new RoutedEventHandler(MixpanelAcceptance_Click);
        }

        /// <summary>
        /// IsChecked is nullable, and GetValueOrDefault turns an indeterminate (null) state into
        /// false. Both boxes are needed only when RequireMixpanelAccepted is set, which is false in
        /// this class and never reassigned here.
        /// </summary>
        private void PPAcceptance_Click(object sender, RoutedEventArgs e)
        {
            PPAccepted = PPAcceptance.IsChecked.GetValueOrDefault();
            if (RequireMixpanelAccepted)
            {
                MainViewModel.Instance().NextEnabled = PPAccepted && MixpanelAccepted;
            }
            else
            {
                MainViewModel.Instance().NextEnabled = PPAccepted;
            }
        }

        /// <summary>
        /// This handler changes NextEnabled only when Mixpanel acceptance is required, since
        /// otherwise the consent box alone decides it.
        /// </summary>
        private void MixpanelAcceptance_Click(object sender, RoutedEventArgs e)
        {
            MixpanelAccepted = MixpanelAcceptance.IsChecked.GetValueOrDefault();
            if (RequireMixpanelAccepted)
            {
                MainViewModel.Instance().NextEnabled = PPAccepted && MixpanelAccepted;
            }
        }

        /// <summary>
        /// Runs each time the pane is shown, and the order matters. The restored static flags go
        /// into the checkboxes first. Region defaults and vm.MixpanelAcceptance then overwrite
        /// them, and the flags are read back from the boxes. The JP and EU overrides come last,
        /// before NextEnabled is computed a second time.
        /// </summary>
        public void Awake()
        {
            MainViewModel vm = MainViewModel.Instance();
            // Extract region code from LocalizationProvider for privacy scheme purpose.
            string regionCode = LocalizationProvider.RegionCode;
            PPRegionManager.RegionCategory rc = PPRegionManager.GetCategory(regionCode);

            // Set initial value defaultPrivacyCheck after getting information from scheme.csv
            defaultPrivacyCheck = PPRegionManager.DefaultPrivacyPolicyCheckbox(rc);

            // This code block is important in Update/Modify changes. State of privacypolicy checked wasn't remembered.
            if (!vm.DefaultCheckState && !PPAccepted && defaultPrivacyCheck)
            {
                // vm.DefaultCheckState records that the region default was applied once, so the
                // default does not tick the box again after the user unticks it and comes back.
                vm.DefaultCheckState = true;
                PPAccepted = true;

            }

            // Set privacy checkbox state
            PPAcceptance.IsChecked = PPAccepted;

            // Set Mixpanel checkbox state
            MixpanelAcceptance.IsChecked = MixpanelAccepted;

            vm.BackVisible = true;
            vm.BackEnabled = true;
            vm.NextVisible = true;
            // This first NextEnabled value reflects the restored flags. It is recomputed at the
            // end of Awake, after the region overrides.
            if (PPControl.RequireMixpanelAccepted)
            {
                vm.NextEnabled = PPAccepted && MixpanelAccepted;
                vm.MixpanelAcceptance = MixpanelAccepted;
            }
            else
            {
                vm.NextEnabled = PPAccepted;
                vm.MixpanelAcceptance = MixpanelAccepted;
            }

            // A split limit of 2 keeps only the language part before the first hyphen, e.g.
            // "en-US" gives "en" and "zh-Hans-CN" gives "zh".
            string[] localeName = System.Globalization.CultureInfo.CurrentCulture.Name.Split(new char[] { '-' }, 2);

            string cultureLanguage = localeName[0];

            string regionCategory = PPRegionManager.GetCategory(regionCode).ToString();

            Title.Text = LocalizationProvider.Get("WelcomeEulaDlgTitle");
            TextRange ppRange = new TextRange(PPContent.ContentStart, PPContent.ContentEnd);
            // TextRange.Load replaces the whole PPContent document with the RTF stream chosen by
            // category name (e.g. "EU") and language.
            ppRange.Load(LocalizationProvider.GetNewPP(regionCategory, cultureLanguage), DataFormats.Rtf);
            PPCheckboxText.Text = LocalizationProvider.Get("PPAccept");
            MixpanelCheckboxText.Text = LocalizationProvider.Get("MixpanelAccept");

            // Hidden, unlike Collapsed, keeps the checkbox's layout space. By the region rules, EU
            // hides the consent box, CN and JP hide the Mixpanel box, and AP, which the switches
            // do not list, shows both.
            PPAcceptance.Visibility = PPRegionManager.DisplayConsentCheckbox(rc) ? Visibility.Visible : Visibility.Hidden;
            MixpanelAcceptance.Visibility = PPRegionManager.DisplayMixpanelCheckbox(rc) ? Visibility.Visible : Visibility.Hidden;

            // Set default for checkboxes
            MixpanelAcceptance.IsChecked = PPRegionManager.DefaultMixpanelCheckboxState(rc);

            // Restore previous state of checkboxes
            MixpanelAcceptance.IsChecked = vm.MixpanelAcceptance;
            // The region default set just above is overwritten by vm.MixpanelAcceptance, so the
            // Mixpanel box shows the view model's saved value. Both flags are then read back from
            // the boxes so the statics match what is displayed.
            PPAccepted = PPAcceptance.IsChecked.GetValueOrDefault();
            MixpanelAccepted = MixpanelAcceptance.IsChecked.GetValueOrDefault();

            // EU gets the plain Next label and every other category gets the Agree label.
            // NextButtonText looks the category up again from the raw region code.
            vm.NextText = PPRegionManager.NextButtonText(regionCode);

            // JP has both checkboxes checked and EU only has the ppcheckbox checked
            if ("JP".Equals(regionCategory))
            {
                // JP turns Mixpanel acceptance on, whatever value was restored.
                MixpanelAcceptance.IsChecked = true;
                MixpanelAccepted = true;
            }
            else if ("EU".Equals(regionCategory))
            {
                // EU hides the consent box, so acceptance is set only in the flag, and the box's
                // IsChecked is left as it was.
                PPAccepted = true;
            }

            // Final NextEnabled: with RequireMixpanelAccepted false only PPAccepted counts, so EU
            // gives true and a US user with an unticked consent box gives false.
            if (PPControl.RequireMixpanelAccepted)
            {
                vm.NextEnabled = PPAccepted && MixpanelAccepted;
                vm.MixpanelAcceptance = MixpanelAccepted;
            }
            else
            {
                vm.NextEnabled = PPAccepted;
                vm.MixpanelAcceptance = MixpanelAccepted;
            }
        }

        public UserControl AsUserControl()
        {
            return this;
        }

        /// <summary>
        /// Reads the static flag, so the choice made on any PPControl instance is what gets passed
        /// on.
        /// </summary>
        public IInstallerPane Next()
        {
            if (PPControl.MixpanelAccepted)
            {
                return new InstallProgressControl("1");
            }
            else
            {
                return new InstallProgressControl("0");
            }
        }

        /// <summary>
        /// Builds a new EULAControl each time; this pane's state carries over through the static
        /// fields, not through the instance.
        /// </summary>
        public IInstallerPane Prev()
        {
            return new EULAControl();
        }

        /**
     *   Copy the privacy policy into dstStream for the region category and the system culture language.
     */
        public static void CopyPP(Stream dstStream)
        {
            // Resource names use the lower-cased category and language. Category US or USOTHER
            // with culture "en-US" reads "...PP.USCA.en.pdf", and CN with language "zh" reads the
            // CN file. Every other case, including CN with another language, reads
            // "...PP.<language>.pdf". If no resource has the built name, GetManifestResourceStream
            // returns null and the CopyTo call throws.
            string[] localeName = System.Globalization.CultureInfo.CurrentCulture.Name.Split(new char[] { '-' }, 2);
            string cultureLanguage = localeName[0];
            string regionCategory = PPRegionManager.GetCategory(LocalizationProvider.RegionCode).ToString().ToLower();
            string culture = cultureLanguage.ToLower();

            // Retrieved differentiated PP based on Region Category
            if (("us".Equals(regionCategory)) || ("usother".Equals(regionCategory)))
            {
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Sony.InstallerBootstrapper.EmbeddedAssets.PP.USCA." + culture + ".pdf")
                   .CopyTo(dstStream);
            }
            else if ("cn".Equals(regionCategory) && culture.Equals("zh"))
            {
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Sony.InstallerBootstrapper.EmbeddedAssets.PP.CN.zh.pdf")
                   .CopyTo(dstStream);
            }
            else
            { // For EMEA, AP, and Japan

                Assembly.GetExecutingAssembly().GetManifestResourceStream("Sony.InstallerBootstrapper.EmbeddedAssets.PP." + culture + ".pdf")
                    .CopyTo(dstStream);
            }

        }
        /*
         *  Internal class for release region manager.
         */
        class PPRegionManager
        {
            /// <summary>
            /// Cache for the parsed scheme, which stays null until the Scheme getter first runs.
            /// </summary>
            private static Dictionary<string, RegionCategory> scheme = null;

            protected static Dictionary<string, RegionCategory> Scheme
            {
                get
                {
                    // The CSV is parsed on first access only; later calls return the cached
                    // dictionary.
                    if (scheme == null)
                    {
                        MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard, "Populating Schemes");
                        // Copying leaves the MemoryStream at its end, which is why it is rewound
                        // below before the parser reads it.
                        var memoryStream = new MemoryStream();
                        Assembly.GetExecutingAssembly().GetManifestResourceStream("Sony.InstallerBootstrapper.EmbeddedAssets.scheme.csv")
                            .CopyTo(memoryStream);

                        memoryStream.Seek(0, SeekOrigin.Begin); // Reset stream position
                        scheme =
                            new Dictionary<string, RegionCategory>();
                        using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(
                                memoryStream))
                        {
                            parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                            parser.SetDelimiters(new string[] { "," });
                            while (!parser.EndOfData)
                            {
                                //Process row
                                string[] fields = parser.ReadFields();
                                // Each row must hold exactly a region code and a category. A
                                // shorter or longer row, such as "FR" alone or "FR,EU,x", is
                                // logged and skipped.
                                if (fields.Length != 2)
                                {
                                    MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard,
                                        string.Format(
                                            "Error parsing CSV scheme: Expected two fields in row \"{0}\". Row will be ignored.",
                                            string.Join(",", fields)));
                                    continue;
                                }

                                // Both fields are upper-cased, so keys match GetCategory's
                                // upper-cased lookup and category names match without regard to
                                // case, e.g. "fr,eu" maps FR to EU.
                                string key = fields[0].ToUpper();
                                string value = fields[1].ToUpper();
                                MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard,
                                    "Processing '" + key + "'/'" + value + "'");
                                // A repeated key is only logged, and the assignment below lets the
                                // last row win.
                                if (scheme.ContainsKey(key))
                                {
                                    MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard,
                                        "Warning: Duplicate key \"" + key +
                                        "\" in scheme. The newer value will overwrite the older one.");
                                }

                                RegionCategory rcategory;
                                switch (value)
                                {
                                    case "JP": rcategory = RegionCategory.JP; break;
                                    case "US": rcategory = RegionCategory.US; break;
                                    case "USOTHER": rcategory = RegionCategory.USOTHER; break;
                                    case "EU": rcategory = RegionCategory.EU; break;
                                    case "CN": rcategory = RegionCategory.CN; break;
                                    case "AP": rcategory = RegionCategory.AP; break;
                                    // Unrecognized category text falls back to AP instead of
                                    // dropping the row.
                                    default:
                                        MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard,
                                            String.Format("Unknown region category \"{0}\". Defaulting to \"{1}\".",
                                                fields[1], DefaultRegionCategory));
                                        rcategory = DefaultRegionCategory;
                                        break;
                                }

                                scheme[key] = rcategory;
                            }
                        }
                    }

                    return scheme;
                }
            }

            /// <summary>
            /// The lookup ignores case because the code is upper-cased, and codes missing from the
            /// scheme yield AP. A null regionCode throws at ToUpper.
            /// </summary>
            public static RegionCategory GetCategory(String regionCode)
            {
                if (Scheme.ContainsKey(regionCode.ToUpper()))
                {
                    return Scheme[regionCode.ToUpper()];
                }
                MainViewModel.Bootstrapper.Engine.Log(LogLevel.Standard,
                    String.Format("No PP scheme associated with region \"{0}\". Defaulting to \"{1}\".",
                        regionCode.ToUpper(), DefaultRegionCategory));
                return DefaultRegionCategory;
            }

            public enum RegionCategory
            {
                JP,
                US,
                USOTHER,
                EU,
                AP,
                CN

            }

            /// <summary>
            /// Fallback category for unknown CSV values and for unmapped region codes.
            /// </summary>
            public static readonly RegionCategory DefaultRegionCategory = RegionCategory.AP;

            /// <summary>
            /// These lookups return their final value for any category the switch does not list,
            /// which here is AP.
            /// </summary>
            public static bool DisplayConsentCheckbox(RegionCategory rc)
            {
                switch (rc)
                {
                    case RegionCategory.EU: return false;
                    case RegionCategory.US: return true;
                    case RegionCategory.USOTHER: return true;
                    case RegionCategory.CN: return true;
                    case RegionCategory.JP: return true;
                }
                return true;
            }
            /// <summary>
            /// Returns false for every category; Awake uses it as the one-time default for the
            /// consent box.
            /// </summary>
            public static bool DefaultPrivacyPolicyCheckbox(RegionCategory rc)
            {
                switch (rc)
                {
                    case RegionCategory.EU: return false;
                    case RegionCategory.US: return false;
                    case RegionCategory.USOTHER: return false;
                    case RegionCategory.CN: return false;
                    case RegionCategory.JP: return false;
                }
                return false;
            }

            public static bool DisplayMixpanelCheckbox(RegionCategory rc)
            {
                switch (rc)
                {
                    case RegionCategory.EU: return true;
                    case RegionCategory.US: return true;
                    case RegionCategory.USOTHER: return true;
                    case RegionCategory.CN: return false;
                    case RegionCategory.JP: return false;
                }
                return true;
            }

            /// <summary>
            /// Only JP defaults to ticked.
            /// </summary>
            public static bool DefaultMixpanelCheckboxState(RegionCategory rc)
            {
                switch (rc)
                {
                    case RegionCategory.EU: return false;
                    case RegionCategory.US: return false;
                    case RegionCategory.USOTHER: return false;
                    case RegionCategory.CN: return false;
                    case RegionCategory.JP: return true;
                }
                return false;
            }

            public static string NextButtonText(string regionCode)
            {
                if (GetCategory(regionCode) == RegionCategory.EU)
                {
                    return LocalizationProvider.Get("WixUINext");
                }
                else
                {
                    return LocalizationProvider.Get("Agree");
                }
            }

        }
    }
}
