/*
 * Locates the add-in's files on disk and makes sure the web editor and its WebView2 runtimes are
 * present. The root folder is the installed copy when one is found through Program Files or the
 * uninstall registry entries, and otherwise the loaded assembly's own folder. It is cached after
 * the first lookup. EnsureWebSideAvailable unpacks the runtimes archive from resources beside the
 * assembly when it is missing. It copies the editor folder from the install location to the root
 * only when the two differ, and it logs failures rather than throwing them.
 */
using System.IO;
using System.IO.Compression;
using System.Reflection;
using PowerPointAddIn4.ChartEditor.Properties;
using Slider.Common.Services;
using Slider.Common.Utils;
using Environment = System.Environment;

namespace PowerPointAddIn4.ChartEditor.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Set by the first GetAbsolutePath call and not changed afterwards.
        /// </summary>
        private static string _rootFolder;
        private static string _torveDexDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SA");
        
        /// <summary>
        /// An empty relative path returns the root folder itself, which EnsureWebSideAvailable uses
        /// as the copy target.
        /// </summary>
        public static string GetAbsolutePath(string relativePath)
        {
            if (_rootFolder == null) 
                _rootFolder = GetInstallPath() ?? GetExecutingPath();
            return Path.Combine(_rootFolder, relativePath);
        }

        public static string GetRawUserInfo()
        {
            // When the settings service returns null, an empty JSON object stands in.
            return SettingsService.Instance.LoadUserInfo(UserInfoType.Charts) ?? "{}";
        }
        
        public static void EnsureWebSideAvailable()
        {
            try
            {
                // The runtimes are handled first; if unpacking throws, the editor copy is skipped
                // too, because both calls share one try block.
                EnsureWebRuntimesAvailable(GetExecutingPath());
                EnsureWebEditorAvailable(GetInstallPath(), GetAbsolutePath(""));
            }
            catch (System.Exception e)
            {
                SliderEventLog.Logger.LogEvent("Не удалось скопировать файлы редактора", false, false, e.Message + " \n" + e.StackTrace);
            }
        }
        
        public static void EnsureWebEditorAvailable(string source, string dest)
        {
            // Nothing is copied when either folder is unknown or both are the same, which is the
            // case whenever the cached root is the install location itself.
            if (dest == source || dest == null || source == null) return;
            const string folderName = "ChartEditorWeb";
            Slider.Common.Utils.FileUtils.CopyDirectory(Path.Combine(source, folderName), Path.Combine(dest, folderName), true);
        }
        
        public static void EnsureWebRuntimesAvailable(string dest)
        {
            // The folder's presence is the only completeness check, so any existing runtimes
            // folder, even an empty one, skips unpacking.
            var runtimes = Path.Combine(dest, "runtimes");
            if (Directory.Exists(runtimes))
                return;
            try
            {
                UnpackZipResource(dest, Resources.WebView2Runtimes);
            }
            catch
            {
                // A partly unpacked folder would pass the check above at the next start.
                if (Directory.Exists(runtimes)) Directory.Delete(runtimes, true);
                throw;
            }
        }
        
        private static string GetInstallPath()
        {
            // The Program Files folders take precedence over the registry.
            var msiFolder = GetPossibleMSIInstallPath();
            if (msiFolder != null && Directory.Exists(msiFolder)) return msiFolder;
            
            using var softwareKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software");
            // The 32-bit registry view under WOW6432Node is tried before the native one.
            using var subKey = softwareKey.OpenSubKey("WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall") ?? softwareKey.OpenSubKey("Microsoft\\Windows\\CurrentVersion\\Uninstall");
            var rootFolder = "";
            if (subKey != null)
            {
                // Two key names for the add-in are tried in order, the suffixed one first.
                using var addInKey = subKey.OpenSubKey("{51C770E5-567F-418A-866E-4068819B3633}_is1") ?? subKey.OpenSubKey("{51C770E5-567F-418A-866E-4068819B3633}");
                if (addInKey != null)
                {
                    rootFolder = addInKey.GetValue("InstallLocation")?.ToString();
                    // The files used here sit in a Source subfolder of the recorded install
                    // location.
                    if (rootFolder != null) rootFolder = Path.Combine(rootFolder, "Source");
                }
            }
            // rootFolder starts as "" and may become null; Directory.Exists returns false for
            // both, so a missing key or value ends in null.
            if (Directory.Exists(rootFolder))
            {
                return rootFolder;
            }
            return null;
        }
        
        private static string GetExecutingPath()
        {
            // CodeBase is a file URI; its local path is the assembly's path on every system.
            return Path.GetDirectoryName(new System.Uri(Assembly.GetAssembly(typeof(FileUtils)).CodeBase).LocalPath);
        }
        
        private static string GetPossibleMSIInstallPath()
        {
            var programFilesFolderX86 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "TorveDex/Slider Diagram");
            var programFilesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "TorveDex/Slider Diagram");
            // The native Program Files folder is checked before the x86 one.
            if (Directory.Exists(programFilesFolder)) return programFilesFolder;
            if (Directory.Exists(programFilesFolderX86)) return programFilesFolderX86;
            return null;
        }
        
        private static void UnpackZipResource(string output, byte[] data)
        {
            // The resource bytes go to a temporary file because extraction here reads from a path;
            // the finally block removes that file whether or not extraction succeeds.
            var tempPath = Path.GetTempFileName();
            File.WriteAllBytes(tempPath, data);
            try
            {
                Directory.CreateDirectory(output);
                // This overload throws if any extracted file already exists in output.
                ZipFile.ExtractToDirectory(tempPath, output);
            }
            finally
            {
                File.Delete(tempPath);
            }
        }
    }
}
