/*
 * Finds the Windows Installer products on the machine that share this installer's upgrade code,
 * and compares their versions with the running bundle's version. Initialize reads the bundle
 * version and product code from the engine held by MainViewModel, so MainViewModel.Initialize must
 * have run first. It then fills RelatedProducts by querying WMI for installed products and opening
 * each product's cached package read-only to read its UpgradeCode property. CanPerformInstallation
 * and RemoveRelatedProducts read that static list, so they depend on Initialize having run. An
 * optional progress bar stays indeterminate while the query runs, then advances once for each
 * product examined.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace Sony.InstallerBootstrapper
{
    static class MSIHelper
    {
        /// <summary>
        /// Bundle version that CanPerformInstallation compares each related product's version
        /// against.
        /// </summary>
        public static Version ProgramVersion;

        public static Guid UpgradeCode;
        public static Guid ProductCode;
        public static List<MSIMetadata> RelatedProducts;
        /// <summary>
        /// When progressBar is given, its properties are changed directly, so the call has to come
        /// from the thread that owns that WPF control.
        /// </summary>
        internal static void Initialize(System.Windows.Controls.ProgressBar progressBar = null)
        {
            ProgramVersion = MainViewModel.Bootstrapper.Engine.VersionVariables["WixBundleVersion"]; 
            ProductCode = Guid.Parse(MainViewModel.Bootstrapper.Engine.StringVariables["ProductCode"]);
            // Must be assigned before EnumerateRelatedProducts runs, because the match inside its
            // loop reads this static field.
            UpgradeCode = Guid.Parse("4b424698-7258-4b25-b719-a1c5c29ad1fa");
            RelatedProducts = EnumerateRelatedProducts(UpgradeCode, progressBar);
        }

        public static List<MSIMetadata> EnumerateRelatedProducts(Guid upgradeCode, ProgressBar progressBar = null)
        {
            if (progressBar != null)
            {
                progressBar.IsIndeterminate = true;
            }
            List<MSIMetadata> products = new List<MSIMetadata>();
            using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Product");
            // The result's Count is known only after Get returns, which is why the bar is
            // indeterminate up to this point.
            using var mgmtObjects = searcher.Get();

            MainViewModel.Bootstrapper.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Standard, "mgmtObjects.Count: " + mgmtObjects.Count.ToString());

            if (progressBar != null)
            {
                progressBar.IsIndeterminate = false;
                // Maximum equals the number of products, so the bar ends full; with 40 products,
                // Value steps by 1 from 0 to 40.
                progressBar.Maximum = mgmtObjects.Count;
                progressBar.Value = 0;
            }

            foreach (ManagementObject itm in mgmtObjects)
            {
                // Only PackageCode is null-checked; PackageCache is assumed to be present. A product
                // without a parseable upgrade code is not related.
                if (itm != null && itm["PackageCode"] != null)
                {
                    using (var existingDB = new Database(itm["PackageCache"].ToString(), DatabaseOpenMode.ReadOnly))
                    {
                        if (Guid.TryParse(existingDB.ExecutePropertyQuery("UpgradeCode"), out Guid productUpgradeCode) && productUpgradeCode == UpgradeCode)
                        {
                            products.Add(new MSIMetadata(
                              Guid.Parse(itm["IdentifyingNumber"].ToString()),
                              existingDB.ExecutePropertyQuery("ProductName"),
                              existingDB.ExecutePropertyQuery("ProductVersion"),
                              itm));
                        }
                    }
                }
                if (progressBar != null)
                {
                    // Advances for every product, related or not, so the bar tracks products
                    // examined rather than matches found.
                    progressBar.Value += 1;
                }
            }
            return products;
        }

        public static bool CanPerformInstallation()
        {
            foreach (MSIMetadata product in RelatedProducts)
            {
                if (product.Version > ProgramVersion)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows one message box with the upgrade code, then one per related product with its WMI
        /// ProductName, then a closing box.
        /// </summary>
        public static void RemoveRelatedProducts()
        {
           MessageBox.Show("Getting Related Products " + UpgradeCode.ToString());
            foreach (var item in RelatedProducts)
            {
                MessageBox.Show(item.Manager["ProductName"].ToString());
            }
           MessageBox.Show("END Getting Related Products");
        }

        /// <summary>
        /// Keeps the name and version read from the package next to the WMI object they came from,
        /// so callers can read further WMI properties through Manager.
        /// </summary>
        public struct MSIMetadata
        {
            public readonly Guid ProductCode;
            public readonly String DisplayName;
            public readonly Version Version;
            public readonly ManagementObject Manager;

            public MSIMetadata(Guid productCode, String displayName, String version, ManagementObject manager)
            {
                this.ProductCode = productCode;
                this.DisplayName = displayName;
                // Version.Parse throws on a ProductVersion that is not a dotted number, and that
                // exception ends the whole enumeration.
                this.Version = Version.Parse(version);
                this.Manager = manager;
            }

            public override string ToString()
            {
                return "MSIMetadata { ProductCode: " + ProductCode.ToString() + ", DisplayName: " + DisplayName + ", Version: " + Version.ToString() + " }";
            }
        }

    }
}
