/*
 * Resolves ad-attribution data for the running installer and publishes it into
 * SendNetPowerTools.SemDic. It caches that data as JSON in the per-account folder under the
 * roaming application-data directory. On the Official platform, InitializeOfficialFileName records
 * the executable's file name and keeps the first name it sees in ExeName.txt, so later runs reuse
 * that name as the "fName" value. The official load then tries three sources in order: the cached
 * JSON named in the source text file, the JSON named after the current executable, and finally a
 * lookup run on a worker thread, whose result it writes to disk. Other platforms follow the same
 * cache-then-fetch order inline in GetAdvertisementByFileNameAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using RecoverySetup.Models;
using RecoverySetup.Common;

namespace RecoverySetup.Help
{
    public class AdsHelper
    {
        /// <summary>
        /// Set only on the official path, to the JSON file whose data was loaded or written; it
        /// stays unset when nothing was found.
        /// </summary>
        public static string PrintDriverAdvertisementDataFilePath;
        /// <summary>
        /// Base name of the text file that remembers which executable name's JSON cache to load
        /// first; both the official and the other path read and rewrite it.
        /// </summary>
        static string AdvertisementSourceName = "FileRecovery_Ads_Official";
        /// <summary>
        /// Value written into "fName": the name persisted in ExeName.txt when one exists, otherwise
        /// the current entry name.
        /// </summary>
        static string officialFileName;
        /// <summary>
        /// Current executable file name; while it is null the official load returns at once.
        /// </summary>
        static string officialEntryName;
        /// <summary>
        /// Per-account folder under application data, or null when the given path is blank or not
        /// rooted, in which case nothing is persisted or loaded.
        /// </summary>
        static string officialDirectory;



        public static void InitializeOfficialFileName()
        {
            // A non-blank officialFileName means initialization already ran, so this runs at most
            // once per process on the Official platform.
            if (SetupInfo.Current.Platform != PublishPlatform.Official ||
                !string.IsNullOrWhiteSpace(officialFileName)) return;
            try
            {
                // MainModule access can throw; any failure is only traced, and the names stay
                // null, which later disables the official load.
                InitializeOfficialFileName(
                    Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName),
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            catch (Exception ex)
            {
                ReportOfficial("entry-read", ex);
            }
        }

        /// <summary>
        /// Takes the entry name and app-data path as arguments so they can be passed in directly;
        /// both names are reset to entry before ExeName.txt is consulted.
        /// </summary>
        internal static void InitializeOfficialFileName(string entry, string applicationData)
        {
            if (SetupInfo.Current.Platform != PublishPlatform.Official) return;
            officialEntryName = entry;
            officialFileName = entry;
            // Example: a rooted roaming path yields that path combined with AccountFolder, while a
            // relative or blank path yields null and skips all file work below.
            officialDirectory = !string.IsNullOrWhiteSpace(applicationData) && Path.IsPathRooted(applicationData)
                ? Path.Combine(applicationData, SetupInfo.Current.AccountFolder)
                : null;
            try
            {
                if (officialDirectory != null)
                {
                    Directory.CreateDirectory(officialDirectory);
                    var sourceFile = Path.Combine(officialDirectory, "ExeName.txt");
                    // The first run writes the current name; later runs, even from a renamed
                    // executable, read it back, so fName keeps the first-seen name.
                    var persisted = File.Exists(sourceFile) ? File.ReadAllText(sourceFile, Encoding.UTF8).Trim() : null;
                    if (string.IsNullOrWhiteSpace(persisted))
                    {
                        File.WriteAllText(sourceFile, officialFileName, Encoding.UTF8);
                    }
                    else
                    {
                        officialFileName = persisted;
                    }
                }
            }
            catch (Exception ex)
            {
                ReportOfficial("source-save", ex);
            }
            // SemDic is created if missing so fName is present before any ad data loads.
            if (SendNetPowerTools.SemDic == null)
            {
                SendNetPowerTools.SemDic = new Dictionary<string, object>();
            }
            ApplyOfficialFileName(SendNetPowerTools.SemDic);
        }

        static void ApplyOfficialFileName(Dictionary<string, object> data)
        {
            // Only fills "fName" when it is absent or blank, so a value already supplied by the ad
            // data is kept.
            if (string.IsNullOrWhiteSpace(officialFileName)) return;
            if (!data.TryGetValue("fName", out var value) || string.IsNullOrWhiteSpace(Convert.ToString(value)))
            {
                data["fName"] = officialFileName;
            }
        }

        /// <summary>
        /// Returns true only when &lt;exeName&gt;.json exists and deserializes to at least one
        /// entry; that data then replaces SemDic. Path.GetFileName drops any directory part of a
        /// name read from disk, keeping the cache file inside directory.
        /// </summary>
        static bool TryLoadOfficialAdvertisement(string directory, string exeName)
        {
            try
            {
                var cacheFilePath = Path.Combine(directory, Path.GetFileName(exeName) + ".json");
                if (!File.Exists(cacheFilePath)) return false;
                var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(cacheFilePath));
                if (data == null || data.Count == 0) return false;
                ApplyOfficialFileName(data);
                SendNetPowerTools.SemDic = data;
                PrintDriverAdvertisementDataFilePath = cacheFilePath;
                return true;
            }
            catch (Exception ex)
            {
                ReportOfficial("ad-cache-read", ex);
                return false;
            }
        }

        /// <summary>
        /// Ensures the names are initialized, then runs the official load with the server lookup.
        /// </summary>
        static System.Threading.Tasks.Task GetOfficialAdvertisementByFileNameAsync()
        {
            InitializeOfficialFileName();
            return GetOfficialAdvertisementByFileNameAsync(PostClient.GetOfficialAdvertisement);
        }

        /// <summary>
        /// lookup is a parameter and is synchronous, so it is run on the thread pool to keep the
        /// caller free while it waits.
        /// </summary>
        internal static async System.Threading.Tasks.Task GetOfficialAdvertisementByFileNameAsync(Func<string, Dictionary<string, object>> lookup)
        {
            if (SetupInfo.Current.Platform != PublishPlatform.Official || officialEntryName == null) return;
            try
            {
                var exeName = officialEntryName;
                var directory = officialDirectory;
                if (directory == null) return;
                Directory.CreateDirectory(directory);
                var sourceFile = Path.Combine(directory, AdvertisementSourceName + ".txt");
                // The name stored in the source file wins if its JSON loads; otherwise the source
                // file is repointed at the current name before its JSON and then the lookup are
                // tried.
                var cachedFile = File.Exists(sourceFile) ? File.ReadAllText(sourceFile).Trim() : null;
                if (!string.IsNullOrWhiteSpace(cachedFile) && TryLoadOfficialAdvertisement(directory, cachedFile)) return;
                File.WriteAllText(sourceFile, exeName, Encoding.UTF8);
                if (TryLoadOfficialAdvertisement(directory, exeName)) return;
                var data = await System.Threading.Tasks.Task.Run(() => lookup(exeName));
                // A null or empty result leaves SemDic as initialization set it and writes no
                // cache, so the next run queries again.
                if (data == null || data.Count == 0) return;
                ApplyOfficialFileName(data);
                SendNetPowerTools.SemDic = data;
                var content = JsonConvert.SerializeObject(data, Formatting.Indented);
                // The cache is named by the current entry name, matching what the source file now
                // holds, so the next run finds it first.
                var newFilePath = Path.Combine(directory, exeName + ".json");
                File.WriteAllText(newFilePath, content, Encoding.UTF8);
                PrintDriverAdvertisementDataFilePath = newFilePath;
                SendNetPowerTools.TrackInstallerCheck("AdvertisementSaveSucess", "succ");
            }
            catch (Exception ex)
            {
                // Failures are traced and sent as a tracking event, and they are never rethrown.
                ReportOfficial("ad-load", ex);
                SendNetPowerTools.TrackInstallerCheck("AdvertisementSaveFail", ex.Message);
            }
        }

        /// <summary>
        /// Returns the trimmed name if it looks like a bare .exe file name, else null; whitespace
        /// and byte-order-mark characters are stripped first. Example: " setup.exe " becomes
        /// "setup.exe", while ".exe" (length 4) and "a/b.exe" give null.
        /// </summary>
        internal static string NormalizeOfficialFileName(string value)
        {
            value = value?.Trim().Trim('\uFEFF').Trim();
            return !string.IsNullOrWhiteSpace(value) && value.Length <= 255 && value.Length > 4
                && value.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && value.IndexOfAny(new[] { '/', '\\' }) < 0 ? value : null;
        }

        /// <summary>
        /// Logs only the stage and the exception type name, not its message, and swallows any trace
        /// failure so that reporting never throws.
        /// </summary>
        internal static void ReportOfficial(string stage, Exception exception)
        {
            try { System.Diagnostics.Trace.TraceInformation("Official attribution {0}: {1}", stage, exception.GetType().Name); }
            catch { }
        }

        /// <summary>
        /// async void: callers cannot await it or observe its exceptions, so the body catches
        /// everything itself. The Official platform hands the whole job to the official path.
        /// </summary>
        public static async void GetAdvertisementByFileNameAsync()
        {
            if (SetupInfo.Current.Platform == PublishPlatform.Official)
            {
                await GetOfficialAdvertisementByFileNameAsync();
                return;
            }
            try
            {

                var filePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

                string exeName = Path.GetFileName(filePath);


                var directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SetupInfo.Current.AccountFolder);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                string advertisementFilePath = Path.Combine(directoryPath, AdvertisementSourceName+".txt");
                if (!File.Exists(advertisementFilePath))
                {
                    File.WriteAllText(advertisementFilePath, exeName, Encoding.UTF8);
                }
                else
                {
                    // If the stored name's JSON exists, it is loaded into SemDic as is and the
                    // method ends without contacting the server.
                    var storedExeName = File.ReadAllText(advertisementFilePath);
                    if (File.Exists(Path.Combine(directoryPath, storedExeName + ".json")))
                    {
                        advertisementFilePath = Path.Combine(directoryPath, storedExeName + ".json");
                        SendNetPowerTools.SemDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(advertisementFilePath));
                        return;
                    }
                    else
                    {
                        // A stored name without a matching JSON is replaced by the current name.
                        File.WriteAllText(advertisementFilePath, exeName, Encoding.UTF8);
                    }

                }

             
                advertisementFilePath = Path.Combine(directoryPath, exeName + ".json");
                if (!File.Exists(advertisementFilePath))
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    // The fetch runs on the thread pool with argument 3; a null or empty result
                    // writes nothing and leaves SemDic unchanged.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        data = PostClient.GetSEMInfoGoogleAds(exeName, 3);
                    });

                    if (data?.Any()==true)
                    {
                        var content = JsonConvert.SerializeObject(data,Formatting.Indented);
                        File.WriteAllText(advertisementFilePath, content);
                        try
                        {

                            // SemDic is filled by re-reading the saved file, so it holds the JSON
                            // round-tripped form; a failure here still leaves the file on disk.
                            SendNetPowerTools.SemDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(advertisementFilePath));
                            SendNetPowerTools.TrackInstallerCheck("AdvertisementSaveSucess", "succ");
                        }
                        catch (Exception)
                        {
                            SendNetPowerTools.TrackInstallerCheck("AdvertisementSaveFail", "");
                        }
                    }

                }
                else
                {
                    SendNetPowerTools.SemDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(advertisementFilePath));
                }


            }
            catch (Exception ex)
            {
                SendNetPowerTools.TrackInstallerCheck("AdvertisementSaveFail", ex.Message);
            }

        }


    }
}
