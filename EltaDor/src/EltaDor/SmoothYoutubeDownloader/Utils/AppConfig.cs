/*
 * Keeps the app's settings as values under the SmoothYTDownloader subkey of HKEY_CURRENT_USER.
 * Each property reads its value once into a static nullable cache, falling back to its default
 * when the key or value is missing, and every set updates the cache and writes straight through to
 * the registry. Booleans are read back as text and parsed with bool.Parse.
 */
using System;
using Microsoft.Win32;

namespace EltaDor.SmoothYoutubeDownloader.Utils
{
    public static class AppConfig
    {
        private const string SubKeyName = "SmoothYTDownloader";
        
        private const string DownloadPathKeyName = "DownloadPath";
        public const string DownloadPathDefault = @"\";

        private const string MaxResultKeyName = "MaxResult";
        public const int MaxResultDefault = 10;

        private const string DownloadDefaultFormatKeyName = "DownloadMP4ByDefault";
        public const bool DownloadDefaultFormatDefault = false;

        private const string FullScreenModeKeyName = "FulleScreenMode";
        public const bool FullScreenModeDefault = true;

        private static object getValue(string keyName)
        {
            return getValue(keyName, null);
        }

        /// <summary>
        /// Opens the subkey read-only and disposes it; a missing subkey or value yields
        /// defaultValue, so callers see null only if they pass it.
        /// </summary>
        private static object getValue(string keyName, object defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKeyName))
            {
                if ((key == null) || (key.GetValue(keyName) == null))
                {
                    return defaultValue;
                }

                return key.GetValue(keyName);
            }
        }

        /// <summary>
        /// Opens the subkey for writing, creating it when absent, then flushes and closes it after
        /// the single write.
        /// </summary>
        private static void setValue(string keyName, object value)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKeyName, true);

            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(SubKeyName);
            }

            key.SetValue(keyName, value);
            key.Flush();
            key.Close();
        }

        private static string downloadPath = null;

        public static string DownloadPath
        {
            get
            {
                if (downloadPath == null)
                {
                    downloadPath = (string)getValue(DownloadPathKeyName, DownloadPathDefault);
                }

                // Guarantees a trailing backslash on every read, e.g. "\Videos" becomes
                // "\Videos\"; the cache keeps the added slash.
                if (!downloadPath.EndsWith(@"\"))
                {
                    downloadPath += @"\";
                }

                return downloadPath;
            }
            set
            {
                downloadPath = value;

                // Null or empty falls back to the root, "\"; the value is stored as given, without
                // the slash the getter adds.
                if (string.IsNullOrEmpty(downloadPath))
                {
                    downloadPath = DownloadPathDefault;
                }

                setValue(DownloadPathKeyName, downloadPath);
            }
        }

        private static int? maxResult = null;

        public static int MaxResult
        {
            get
            {
                if (maxResult == null)
                {
                    // The registry value is cast straight to int, as the setter stores an int.
                    maxResult = (int)getValue(MaxResultKeyName, MaxResultDefault);
                }

                return maxResult.Value;
            }
            set
            {
                maxResult = value;

                // Zero or negative counts are replaced by 10 before saving; no upper bound is
                // applied here, Settings checks that.
                if (maxResult <= 0)
                {
                    maxResult = MaxResultDefault;
                }

                setValue(MaxResultKeyName, maxResult);
            }
        }

        private static bool? downloadDefaultFormat = null;

        public static bool DownloadDefaultFormat
        {
            get
            {
                if (downloadDefaultFormat == null)
                {
                    // A missing value parses the default's text, "False"; a stored value must be
                    // text bool.Parse accepts.
                    downloadDefaultFormat = bool.Parse((string)getValue(DownloadDefaultFormatKeyName, DownloadDefaultFormatDefault.ToString()));
                }

                return (bool)downloadDefaultFormat;
            }
            set
            {
                downloadDefaultFormat = value;
                setValue(DownloadDefaultFormatKeyName, downloadDefaultFormat);
            }
        }

        private static bool? fullScreenMode = null;

        public static bool FullScreenMode
        {
            get
            {
                if (fullScreenMode == null)
                {
                    fullScreenMode = bool.Parse((string)getValue(FullScreenModeKeyName, FullScreenModeDefault.ToString()));
                }

                return (bool)fullScreenMode;
            }
            set
            {
                fullScreenMode = value;
                setValue(FullScreenModeKeyName, fullScreenMode);
            }
        }
    }
}
