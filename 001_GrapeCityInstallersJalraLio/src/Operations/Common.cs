/*
 * Shared static helpers that run installer startup: loading the product list XML, probing network
 * reachability with optional proxy credentials, building the product tiles and checking machine
 * state before work begins. startInstallation is the main path: it shows the splash, checks
 * connectivity (except in Uninstall mode), loads the product XML, checks registry access and
 * installed products, then either builds tiles and navigates or hands off to MainOperation. State
 * is shared through Global: ProductXml is cached after the first successful load, and the
 * ProxyUri, DomainUser and DomainUserPassword that CheckIfOnInternet finds are reused by every
 * later web request here. PopulateTiles and PopulateProductsForUninstall read Global.ProductXml
 * and Global.GCInstalledPrds, so both must be filled first. Captions and messages are resource
 * keys resolved by GetResourceString, which yields an empty string for unknown keys.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using GrapeCity.Installers.JalraLio.Containers;
using GrapeCity.Installers.JalraLio.Controls;
using GrapeCity.Installers.JalraLio.Pages;
using GrapeCity.Installers.JalraLio.SilentInstallation;
using GrapeCity.Installers.JalraLio.Splash;
using GrapeCity.Installers.JalraLio.Variables;
using Microsoft.Win32;
using Path = System.IO.Path;

#endregion

namespace GrapeCity.Installers.JalraLio.Operations {
    internal static class Common {
        /// <summary>
        /// Copies the input from its current position to the end into memory and returns the bytes.
        /// The input stream is neither rewound nor disposed here.
        /// </summary>
        internal static byte[] ReadStreamToArray(Stream input) {
            using (var ms = new MemoryStream()) {
                CopyTo(input, ms);
                return ms.ToArray();
            }
        }


        /// <summary>
        /// Copies in 16 KB chunks until Read returns 0, which marks end of stream. Each Write sends
        /// only the bytes actually read, so a final short read of 1000 bytes writes exactly 1000.
        /// </summary>
        static void CopyTo(this Stream input, Stream output) {
            var buffer = new byte[16384];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Sets Message on the UI message entry whose ProductName equals the container's PrdName
        /// and advances its CurrentStep by one. With no matching entry nothing changes; when
        /// several entries share the name, only the first is updated.
        /// </summary>
        internal static void UpdateMessenger(ProductContainer prd, string msg) {
            // The All check ensures the FirstOrDefault calls below find an entry and do not yield
            // null.
            if (Global.UIMessages.All(p => p.ProductName != prd.PrdName)) {
                return;
            }
            Global.UIMessages.FirstOrDefault(p => p.ProductName == prd.PrdName).Message = msg;
            Global.UIMessages.FirstOrDefault(p => p.ProductName == prd.PrdName).CurrentStep = Global.UIMessages.FirstOrDefault(p => p.ProductName == prd.PrdName).CurrentStep + 1;
        }

        /// <summary>
        /// Counts Win32_Processor objects through a WMI query. It starts from 1, so if WMI fails
        /// the error is logged and 1 is returned.
        /// </summary>
        internal static int GetCpus() {
            Global.AddToLog(GetResourceString("CPUGetMsgLog"), "", null);
            int cpus = 1;
            try {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Processor")) {
                    using (ManagementObjectCollection processors = searcher.Get()) {
                        cpus = processors.Count;
                    }
                }
            }
            catch (Exception ex) {
                Global.AddToLog(GetResourceString("CPUGetErrorMsgLog"), "", null);
                Global.AddToLog(GetResourceString("ErrorLog"), ex.Message);
            }

            return cpus;
        }


        /// <summary>
        /// Logs the caption and text, then shows a modal Yes/No box. txt and msg are resource keys;
        /// addedmsg is appended as given on a new line. The dialog's result is returned.
        /// </summary>
        internal static bool ShowYesNo(string txt, string msg, bool hidescroll, string addedmsg = "") {
            Global.AddToLog(GetResourceString(txt), GetResourceString(msg));
            DtiMessageBoxWithScrollBar messageBox = new DtiMessageBoxWithScrollBar(GetResourceString(txt), GetResourceString(msg) + Environment.NewLine + addedmsg, MessageBoxButton.YesNo, hidescroll);
            return messageBox.ShowDialog().Value;
        }

        /// <summary>
        /// Sends a HEAD request to url and returns true only for a 200 OK response; any other
        /// status or a WebException gives false, and each outcome is logged. WebRequest.Create runs
        /// outside the try, so a malformed url throws to the caller.
        /// </summary>
        internal static bool CheckIfLinkLive(string url) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            if (!string.IsNullOrEmpty(Global.ProxyUri)) {
                // The true argument is bypassOnLocal, so local addresses skip the proxy; the
                // credentials are the ones stored in Global, which CheckIfOnInternet may have set.
                WebProxy wp = new WebProxy(Global.ProxyUri, true) {
                    Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword)
                };
                request.Proxy = wp;
            }

            // Timeout.Infinite means the request waits with no limit.
            request.Timeout = Timeout.Infinite;
            request.KeepAlive = true;
            // HEAD asks for headers only, so no body is downloaded.
            request.Method = "HEAD";

            try {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    if (response.StatusCode == HttpStatusCode.OK) {
                        Global.AddToXmlLog(@"Checking if link is live : " + url, "true");
                        return true;
                    }
                    Global.AddToXmlLog(@"Checking if link is live : " + url, "false");
                    return false;
                }
            }
            catch (WebException w) {
                Global.AddToXmlLog(@"Checking if link is live : " + url, "false");
                Global.AddToXmlLog("Exception", w.Message);
                return false;
            }
        }

        /// <summary>
        /// Tests connectivity with a HEAD request to the link held in the InternetCheckLink
        /// resource. The first try uses the Global proxy if one is set. When it fails, the method
        /// reads a proxy from the registry, extracts the embedded credential library, fetches
        /// stored credentials for that proxy and retries. A successful retry stores the proxy and
        /// credentials in Global for all later requests. Every failure in the fallback throws a
        /// plain Exception, which the outer catch logs before returning false.
        /// </summary>
        internal static bool CheckIfOnInternet() {
            string internetcheck = GetResourceString("InternetCheckLink");
            try {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(internetcheck);

                if (!string.IsNullOrEmpty(Global.ProxyUri)) {
                    WebProxy wp = new WebProxy(Global.ProxyUri, true) {
                        Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword)
                    };
                    request.Proxy = wp;
                }

                request.Timeout = Timeout.Infinite;
                request.KeepAlive = true;
                request.Method = "HEAD";

                // Any exception from the first attempt, not only a WebException, leads into the
                // proxy fallback below.
                try {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                        if (response.StatusCode == HttpStatusCode.OK) {
                            Global.AddToXmlLog($"Checking internet connectivity by pinging {internetcheck}", "true");
                            return true;
                        }
                        Global.AddToXmlLog($"Checking internet connectivity by pinging {internetcheck}", "false");
                        return false;
                    }
                }
                catch {
                    Global.AddToXmlLog($"Checking internet connectivity by pinging {internetcheck}", "false");
                    string proxyip;
                    int proxyport;
                    // With no proxy found in the registry there is nothing to retry with, so the
                    // method ends with false.
                    if (!RegistryOps.CheckIfProxy(out proxyip, out proxyport)) {
                        throw new Exception();
                    }

                    // The credential library is extracted beside the executing assembly before
                    // CredentialOps.GetCredential is called; if extraction fails the method
                    // returns false.
                    if (!Xtraction.ExtractResourceByName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GrapeCity.Installers.JalraLio.dll.CredentialManagement.dll", "CredentialManagement.dll", false)) {
                        throw new Exception();
                    }

                    string username;
                    string password;
                    // Stored credentials are looked up by proxy address and port; when none are
                    // found the method returns false.
                    if (!CredentialOps.GetCredential(proxyip, proxyport, out username, out password)) {
                        throw new Exception();
                    }

                    WebProxy wp = new WebProxy(string.Format("{0}:{1}", proxyip, proxyport), true) {
                        Credentials = new NetworkCredential(username, password)
                    };

                    // A new request object is created because an HttpWebRequest cannot be
                    // reconfigured and sent again after GetResponse has been called on it.
                    request = (HttpWebRequest)WebRequest.Create(internetcheck);
                    request.Proxy = wp;
                    request.Timeout = Timeout.Infinite;
                    request.KeepAlive = true;
                    request.Method = "HEAD";

                    try {
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                            if (response.StatusCode != HttpStatusCode.OK) {
                                throw new Exception();
                            }
                            // Global proxy settings change only after the retry returns 200 OK, so
                            // a failed retry leaves earlier values untouched.
                            Global.ProxyUri = string.Format("{0}:{1}", proxyip, proxyport);
                            Global.DomainUser = username;
                            Global.DomainUserPassword = password;
                            Global.AddToLog($"Checking internet connectivity by pinging {internetcheck}", "true");
                            return true;
                        }
                    }
                    catch {
                        // Any failure of the retry becomes a new plain Exception, so the outer
                        // catch logs that exception's message and not the original one.
                        throw new Exception();
                    }
                }
            }
            catch (Exception ex) {
                Global.AddToXmlLog("Connecting to internet", "false");
                Global.AddToXmlLog("Exception", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Looks the key up in the application-level resources. A missing key yields null, whose
        /// ToString throws, so the catch turns unknown keys into an empty string.
        /// </summary>
        internal static string GetResourceString(string name) {
            try {
                return Application.Current.Resources[name].ToString();
            }
            catch {
                return "";
            }
        }

        /// <summary>
        /// Shows a modal OK box whose caption and text come from resource keys; error is passed on
        /// to the dialog. The app shuts down only when close is true and the dialog returns true.
        /// </summary>
        internal static void ShowOk(string txt, string msg, bool hidescroll, string addedmsg = "", bool close = false, bool error = false) {
            DtiMessageBoxWithScrollBar messageBox = new DtiMessageBoxWithScrollBar(GetResourceString(txt), GetResourceString(msg) + Environment.NewLine + addedmsg, MessageBoxButton.OK, hidescroll, error);
            if (messageBox.ShowDialog().Value && close) {
                Global.ShutdownApp(false);
            }
        }

        /// <summary>
        /// Loads the product list at most once: a non-null Global.ProductXml returns true at once.
        /// The source is AlternateProductXmlLink when set, otherwise the ProductXmlLink resource.
        /// Any failure, whether network, non-OK status, XML parse or no matching version, falls
        /// back to the embedded list.
        /// </summary>
        internal static bool GetProductXml() {
            if (Global.ProductXml != null) {
                return true;
            }

            string producturi;
            producturi = string.IsNullOrEmpty(Global.AlternateProductXmlLink) ? GetResourceString("ProductXmlLink") : Global.AlternateProductXmlLink;

            try {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(producturi);

                // Uses the proxy and credentials in Global, which an earlier CheckIfOnInternet may
                // have filled in.
                if (!string.IsNullOrEmpty(Global.ProxyUri)) {
                    WebProxy wp = new WebProxy(Global.ProxyUri, true) {
                        Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword)
                    };
                    request.Proxy = wp;
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    if (response.StatusCode == HttpStatusCode.OK) {
                        using (Stream stream = response.GetResponseStream()) {
                            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8)) {
                                string xmlstr = sr.ReadToEnd();

                                XDocument x = XDocument.Parse(xmlstr);

                                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                                string productVersion = $"{ver.Major}.{ver.Minor}.{ver.Build}";
                                // The query is lazy and runs at First below; a Products element
                                // without a Version attribute then throws, which also leads to the
                                // fallback.
                                IEnumerable<XElement> prdelements = from p in x.Root.Descendants("Products") where p.Attribute("Version").Value == productVersion select p;
                                // The chosen element becomes the root of a new document, so
                                // callers search Root.Descendants("Product") inside one version
                                // only. With no such element First throws, and the catch tries the
                                // embedded list.
                                XDocument xproducts = new XDocument();
                                xproducts.Add(prdelements.First());

                                Global.ProductXml = xproducts;
                                Global.AddToXmlLog("Getting ProductList from server", "true");
                                return true;
                            }
                        }
                    }
                    // A response other than 200 OK that GetResponse did not already throw for ends
                    // here, so it takes the same fallback path.
                    throw new Exception();
                }
            }
            catch (Exception) {
                Global.AddToXmlLog("Getting ProductList from server", "false");
                string name = typeof(App).Namespace;
                // The embedded resource name is the App namespace plus ".QuadaTo.xml". If the
                // resource is missing, the stream is null and the fallback returns false.
                return GetProductXmlFromResource(Assembly.GetExecutingAssembly().GetManifestResourceStream(name + ".QuadaTo.xml"));
            }
        }

        /// <summary>
        /// Applies the same version filter as the online path. It returns false when the stream is
        /// null, the XML cannot be read or it has no Products element for this version.
        /// </summary>
        static bool GetProductXmlFromResource(Stream ms) {
            // The stream is disposed in the finally block whether parsing succeeds or fails. A
            // null stream skips parsing, logs the PrdXmlErrorLog message and returns false.
            if (ms != null) {
                try {
                    Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                    string productVersion = $"{ver.Major}.{ver.Minor}.{ver.Build}";
                    // The StreamReader detects a byte order mark and otherwise reads UTF-8.
                    IEnumerable<XElement> prdelements = from p in XDocument.Load(new StreamReader(ms)).Root.Descendants("Products") where p.Attribute("Version").Value == productVersion select p;
                    XDocument xproducts = new XDocument();
                    xproducts.Add(prdelements.First());

                    Global.ProductXml = xproducts;
                    Global.AddToXmlLog("Getting Products xml from resource", "true");
                    return true;
                }
                catch (Exception ex) {
                    Global.AddToXmlLog("Getting Products xml from resource", "false");
                    Global.AddToXmlLog("Exception", ex.Message);
                    return false;
                }
                finally {
                    ms.Dispose();
                }
            }
            Global.AddToXmlLog(GetResourceString("ErrorLog"), GetResourceString("PrdXmlErrorLog"));
            return false;
        }


        /// <summary>
        /// Reads the Identifier value under the registry description of processor 0 and returns
        /// true unless it contains "x86". A missing key returns false.
        /// </summary>
        internal static bool CheckIf64() {
            bool x64;
            using (RegistryKey envKey = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false)) {
                if (envKey == null)
                    return false;

                x64 = !envKey.GetValue("Identifier").ToString().Contains("x86");
            }

            return x64;
        }

        /// <summary>
        /// Builds one ProductContainer for each installed product whose DisplayName equals a
        /// Product element's ControlPanelEntry exactly (case-sensitive). Each container gets the
        /// element's displnm as its name, is marked not to be installed and has an empty uninstall
        /// string. Returns true when at least one product matched.
        /// </summary>
        internal static bool PopulateProductsForUninstall() {
            bool canrun = false;
            Global.AddToLog(GetResourceString("GetProductsLog"));
            // Its result is not used here; when the list is already loaded this call returns at
            // once from the cache.
            GetProductXml();
            // The list is replaced on each call, so repeated calls do not pile up entries; two
            // installed entries with the same DisplayName still produce two containers.
            Global.ProductContainers = new List<ProductContainer>();
            foreach (GrapeCityProduct prd in Global.GCInstalledPrds) {
                if (Global.ProductXml.Root.Descendants("Product").Any(p => p.Attribute("ControlPanelEntry").Value == prd.DisplayName)) {
                    // When several Product elements share a ControlPanelEntry, the first one in
                    // document order is used.
                    XElement prdelement = Global.ProductXml.Root.Descendants("Product").FirstOrDefault(p => p.Attribute("ControlPanelEntry").Value == prd.DisplayName);
                    Global.ProductContainers.Add(new ProductContainer {
                        ErrorDownloaded = false,
                        ErrorInstalled = false,
                        InstallComplete = false,
                        Ismsi = XmlOps.ISProductMSI(prdelement.Attribute("displnm").Value),
                        PrdName = prdelement.Attribute("displnm").Value,
                        ToBeInstalled = false,
                        UninstallString = "",
                        ZipContainers = null
                    });
                    canrun = true;
                }
            }

            return canrun;
        }

        /// <summary>
        /// Builds one tile for each Product element in the cached XML, skipping those whose
        /// slntdsplynm is in Global.ProductsXcluded. A failed InstallCondition gives
        /// MissingPrerequisites with its reason text; an installed product gives OlderVersion or
        /// Installed by version comparison. Returns false only when the XML holds no Product
        /// elements at all.
        /// </summary>
        internal static bool PopulateTiles() {
            Global.TileProductList = new List<DtiTileControl>();
            GetProductXml();
            VSVersions installedvsversions = new VSVersions();
            SolidColorBrush blurbcolor = new SolidColorBrush(Colors.Red);
            IEnumerable<XElement> products = Global.ProductXml.Root.Descendants("Product");
            BitmapImage backgroundimage = null;
            string blurb = string.Empty;

            if (products != null && products.Count() > 0) {
                foreach (XElement prd in products) {
                    // Exclusion compares the slntdsplynm value exactly against the entries in
                    // ProductsXcluded.
                    if (Global.ProductsXcluded.Contains(prd.Attribute("slntdsplynm").Value)) {
                        continue;
                    }
                    blurb = string.Empty;
                    IEnumerable<XElement> conditions = prd.Descendants("InstallCondition");
                    IEnumerable<XElement> blurbtags = prd.Descendants("Blurb");
                    DtiTileControl tile = null;
                    // A tile is created for each InstallCondition, but tile is overwritten each
                    // time. Only the result of the last condition is kept for the tile.
                    if (conditions != null && conditions.Count() > 0) {
                        foreach (XElement cond in conditions) {
                            string condition = cond.Value;
                            string reason = "";
                            // Check returns the reason text through its out parameter; on failure
                            // it becomes the tile's MissingPrerequisitesString.
                            if (CheckConditions.Check(condition, out reason)) {
                                Global.AddToXmlLog(prd.Attribute("displnm").Value + " " + prd.Attribute("version"), "Can be installed");
                                backgroundimage = new BitmapImage();
                                // A background is loaded only when bckgrnd is present; otherwise
                                // an empty BitmapImage is passed. BeginInit and EndInit bracket
                                // the UriSource change, as BitmapImage requires.
                                if (prd.Attribute("bckgrnd") != null) {
                                    backgroundimage.BeginInit();
                                    backgroundimage.UriSource = MiscOps.GetBackGround(prd.Attribute("bckgrnd").Value);
                                    backgroundimage.EndInit();
                                }

                                if (prd.Attribute("ThemeColor") != null) {
                                    // BrushConverter accepts forms such as "#FF0000" or named
                                    // colors such as "Red"; the cast expects a solid color brush.
                                    blurbcolor = (SolidColorBrush)(new BrushConverter().ConvertFromString(prd.Attribute("ThemeColor").Value));
                                }

                                string titlestring = prd.Attribute("displnm").Value;
                                string cntrlnm = prd.Attribute("ControlPanelEntry").Value.ToLower();
                                tile = new DtiTileControl("", 1, titlestring, blurbcolor, backgroundimage, "", "");
                                tile.ProductTitleString = titlestring;
                                // Installed products are matched by comparing lowercased names, so
                                // "Product X" and "product x" match.
                                IEnumerable<GrapeCityProduct> installedPrds = Global.GCInstalledPrds.Where(gcp => gcp.DisplayName.ToLower() == cntrlnm);
                                if (installedPrds != null && installedPrds.Count() > 0) {
                                    GrapeCityProduct gcprd = installedPrds.FirstOrDefault();
                                    // Both strings must parse as System.Version. Installed 1.2.3
                                    // against listed 1.3.0 gives OlderVersion; 1.3.0 against 1.3.0
                                    // gives Installed. A two-part "1.2" counts as lower than
                                    // "1.2.0" because its missing build is -1.
                                    Version installedVersion = new Version(gcprd.DisplayVersion);
                                    Version listedVersion = new Version(prd.Attribute("version").Value);
                                    if (installedVersion < listedVersion) {
                                        tile.TileType = TileTypeEnum.OlderVersion;
                                        tile.ExistingControlReg = gcprd.RegKey;
                                        Global.AddToXmlLog(prd.Attribute("displnm").Value, "Older version installed");
                                    }
                                    else {
                                        tile.TileType = TileTypeEnum.Installed;
                                        Global.AddToXmlLog(prd.Attribute("displnm").Value + " " + prd.Attribute("version"), "Cannot be installed as this version is already installed");
                                    }

                                    tile.ExistingControlReg = gcprd.RegKey;
                                }
                            }
                            else {
                                Global.AddToXmlLog(prd.Attribute("displnm").Value + " " + prd.Attribute("version"), "Cannot be installed as it misses prerequisites");
                                backgroundimage = new BitmapImage();
                                if (prd.Attribute("bckgrnd") != null) {
                                    backgroundimage.BeginInit();
                                    backgroundimage.UriSource = MiscOps.GetBackGround(prd.Attribute("bckgrnd").Value);
                                    backgroundimage.EndInit();
                                }

                                if (prd.Attribute("ThemeColor") != null) {
                                    blurbcolor = (SolidColorBrush)(new BrushConverter().ConvertFromString(prd.Attribute("ThemeColor").Value));
                                }

                                string titlestring = prd.Attribute("displnm").Value;
                                tile = new DtiTileControl("", 1, titlestring, blurbcolor, backgroundimage, "", "");
                                tile.MissingPrerequisitesString = reason;
                                tile.TileType = TileTypeEnum.MissingPrerequisites;
                                tile.ProductTitleString = titlestring;
                            }
                        }
                    }
                    else {
                        // A product without any InstallCondition gets no prerequisite check; its
                        // type depends only on whether an installed version is found.
                        backgroundimage = new BitmapImage();
                        if (prd.Attribute("bckgrnd") != null) {
                            backgroundimage.BeginInit();
                            backgroundimage.UriSource = MiscOps.GetBackGround(prd.Attribute("bckgrnd").Value);
                            backgroundimage.EndInit();
                        }

                        if (prd.Attribute("ThemeColor") != null) {
                            blurbcolor = (SolidColorBrush)(new BrushConverter().ConvertFromString(prd.Attribute("ThemeColor").Value));
                        }

                        string titlestring = prd.Attribute("displnm").Value;
                        string cntrlnm = prd.Attribute("ControlPanelEntry").Value.ToLower();
                        tile = new DtiTileControl("", 0, titlestring, blurbcolor, backgroundimage, "", "");
                        tile.ProductTitleString = titlestring;
                        IEnumerable<GrapeCityProduct> installedPrds = Global.GCInstalledPrds.Where(gcp => gcp.DisplayName.ToLower() == cntrlnm);
                        if (installedPrds != null && installedPrds.Count() > 0) {
                            GrapeCityProduct gcprd = installedPrds.FirstOrDefault();
                            Version installedVersion = new Version(gcprd.DisplayVersion);
                            Version listedVersion = new Version(prd.Attribute("version").Value);
                            if (installedVersion < listedVersion) {
                                Global.AddToXmlLog(prd.Attribute("displnm").Value, "Older version is installed");
                                tile.TileType = TileTypeEnum.OlderVersion;
                            }
                            else {
                                Global.AddToXmlLog(prd.Attribute("displnm").Value, "Cannot be installed as this version is already installed");
                                tile.TileType = TileTypeEnum.Installed;
                            }

                            tile.ExistingControlReg = gcprd.RegKey;
                        }
                    }

                    // Only the first Blurb element counts; any later ones are ignored.
                    if (blurbtags != null && blurbtags.Count() > 0) {
                        // blurb holds the first Blurb text. It is reset to empty for each product,
                        // so a product without a Blurb gets an empty description.
                        blurb = blurbtags.FirstOrDefault().Value;
                    }

                    // Line breaks are removed after expansion, so "Fast\n__Charts" becomes
                    // "Fast\r\n  Charts\r\n" and then "Fast  Charts".
                    tile.Description = GetExpansionWithTrim(blurb).Replace("\n", string.Empty).Replace("\r", string.Empty);
                    // Tiles start unselected.
                    tile.Selected = false;
                    Global.TileProductList.Add(tile);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// For text containing '\n', trims each line and turns its leading underscores into spaces,
        /// so they survive as indentation, then ends every line, including the last, with
        /// Environment.NewLine. Text without '\n' is returned unchanged, not even trimmed. For
        /// example "  __x" becomes "  x".
        /// </summary>
        internal static string GetExpansionWithTrim(string source) {
            if (source.IndexOf('\n') > -1) {
                string[] lines = source.Split('\n');
                StringBuilder desc = new StringBuilder();

                foreach (string line in lines) {
                    StringBuilder builder = new StringBuilder(line.Trim());
                    // Only leading underscores change: the loop stops at the first other
                    // character, so "a_b" stays as it is.
                    for (int i = 0; i < builder.Length; i++) {
                        if (builder[i] != '_') {
                            break;
                        }

                        builder[i] = ' ';
                    }

                    desc.AppendLine(builder.ToString());
                }

                source = desc.ToString();
            }

            return source;
        }

        /// <summary>
        /// Checks whether Windows Installer is busy by opening the global _MSIExecute mutex and
        /// waiting up to 5000 ms for it. Returns true when the mutex does not exist or is acquired
        /// in time; an acquired mutex is released at once. Returns false when another holder keeps
        /// it for the full five seconds.
        /// </summary>
        internal static bool IsmsiNotRuning() {
            Mutex mutex = null;
            bool locked = false;
            try {
                // Synchronize allows the wait and Modify allows ReleaseMutex; no other rights are
                // requested.
                mutex = Mutex.OpenExisting(@"Global\_MSIExecute", MutexRights.Synchronize | MutexRights.Modify);
                locked = mutex.WaitOne(5000, false);
            }

            catch (System.Threading.WaitHandleCannotBeOpenedException) {
                // mutex doesn't exist
                locked = true;
            }
            catch (ObjectDisposedException) {
                // Mutex was disposed between opening it and attempting to wait on it
                locked = true;
            }
            finally {
                // Only an acquired mutex is released, because releasing a mutex this thread does
                // not own throws.
                if (mutex != null && locked) {
                    mutex.ReleaseMutex();
                }
                mutex?.Dispose();
            }

            Global.AddToXmlLog("No MSI Running", locked.ToString());
            return locked;
        }

        /// <summary>
        /// Returns true only when none of the five process names has a running process;
        /// GetProcessesByName returns an empty array when none match. The result is logged.
        /// </summary>
        internal static bool IsvsClosed() {
            bool closed = false;
            Process[] devenvProcesses = Process.GetProcessesByName("devenv");
            Process[] vcsExpressProcesses = Process.GetProcessesByName("VCSExpress");
            Process[] vbExpressProcesses = Process.GetProcessesByName("VBExpress");
            Process[] wdExpressProcesses = Process.GetProcessesByName("WDExpress");
            Process[] vwdExpressProcesses = Process.GetProcessesByName("VWDExpress");
            if (devenvProcesses.Length == 0 && vcsExpressProcesses.Length == 0 && vbExpressProcesses.Length == 0 && wdExpressProcesses.Length == 0 && vwdExpressProcesses.Length == 0) {
                closed = true;
            }

            Global.AddToXmlLog("All Visual Studios closed", closed.ToString());
            return closed;
        }

        /// <summary>
        /// Runs the startup checks in a fixed order: connectivity, product XML, registry access and
        /// installed products, then the UI or silent path. Each failed check closes the splash in
        /// normal mode and stops; most then show an error box with close set, which shuts the app
        /// down once dismissed. navService is used only in normal mode when fromRoot is false.
        /// </summary>
        internal static void startInstallation(bool fromRoot, NavigationService navService) {
            if (Global.InstlUiMode == UI.NormalMode) {
                Global.GlobalSplash.Show(true);
            }

            // Uninstall mode skips the connectivity check; the product list can still come from
            // the embedded resource if the download fails.
            if (Global.InstlMode != InstallMode.Uninstall && !Common.CheckIfOnInternet()) {
                if (Global.InstlUiMode == UI.NormalMode) {
                    if (Global.InstlUiMode == UI.NormalMode) {
                        Global.GlobalSplash.Close(new TimeSpan(0, 0, 1));
                    }

                    // In normal mode the internet error window is chosen as the startup window; in
                    // other modes the app shuts down.
                    Application.Current.StartupUri = new Uri("InternetErrorWindow.xaml", UriKind.Relative);
                }
                else {
                    if (Global.InstlUiMode == UI.NormalMode) {
                        Global.GlobalSplash.Close(new TimeSpan(0, 0, 1));
                    }

                    Global.ShutdownApp(false);
                }

                return;
            }

            if (!Common.GetProductXml()) {
                if (Global.InstlUiMode == UI.NormalMode) {
                    Global.GlobalSplash.Close(new TimeSpan(0, 0, 1));
                }

                // The product list could be neither downloaded nor read from the embedded
                // resource.
                Common.ShowOk("ErrorProduct", "InternetErrorProduct", true, "", true, true);
                return;
            }

            if (!RegistryOps.IsRegistryWritable()) {
                if (Global.InstlUiMode == UI.NormalMode) {
                    Global.GlobalSplash.Close(new TimeSpan(0, 0, 1));
                }

                Common.ShowOk("Error", "RegAccessError", true, "", true, true);
                return;
            }

            // This fills Global.GCInstalledPrds, which PopulateTiles reads, so it must run before
            // tiles are built.
            if (!Global.PopulateInstalledGrapeCityProducts()) {
                if (Global.InstlUiMode == UI.NormalMode) {
                    Global.GlobalSplash.Close(new TimeSpan(0, 0, 1));
                }

                Common.ShowOk("Error", "ErrorSearchInstalledProducts", true, "", true, true);
                return;
            }

            // Outside normal UI mode no tiles are built and the work is handed to
            // MainOperation.PerformInUninstallation.
            if (Global.InstlUiMode == UI.NormalMode) {
                Global.AddToXmlLog("Assembly Run Mode", "UIED");
                if (!Common.PopulateTiles()) {
                    Global.GlobalSplash.Close(new TimeSpan(0, 0, 1));
                    Common.ShowOk("Error", "InternetErrorProduct", true, "", true, true);
                    return;
                }

                if (!fromRoot) {
                    ModifyOptionPage modify;
                    // Any mode other than Install, logged as change, repair or uninstall, opens
                    // the modify page; Install opens product selection.
                    if (Global.InstlMode != InstallMode.Install) {
                        Global.GlobalSplash.Close(new TimeSpan(0, 0, 1));
                        Global.AddToXmlLog("Installer mode", "Change/Repair/Uninstall");
                        modify = new ModifyOptionPage();
                        navService.Navigate(modify);
                    }
                    else {
                        Global.GlobalSplash.Close(new TimeSpan(0, 0, 1));
                        Global.AddToXmlLog("Installer mode", "Install");
                        ProductSelectionPage prdsel = new ProductSelectionPage();
                        navService.Navigate(prdsel);
                    }
                }
                else {
                    // When called from the root, the home window is chosen as the startup window
                    // instead of navigating.
                    Application.Current.StartupUri = new Uri("HomeWindow.xaml", UriKind.Relative);
                }
            }
            else {
                MainOperation silent = new MainOperation();
                silent.PerformInUninstallation();
            }
        }
    }
}
