/*
 * Stores string key/value pairs in settings.cfg, inside a QuateTia folder under the user's local
 * application data, one "key=value" pair per line. SetString loads the whole file into a
 * dictionary, replaces one key and writes everything back. GetString loads the file and falls back
 * to a default. Errors are written to the console and are never passed to the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace QuateTia
{
    public static class Settings
    {
        /// <summary>
        /// The path is rebuilt from the environment each time it is used.
        /// </summary>
        private static string SettingsFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "QuateTia",
            "settings.cfg");

        public static void SetString(string key, string value)
        {
            try
            {
                // 确保目录存在
                var settingsDir = Path.GetDirectoryName(SettingsFilePath);
                // Does nothing if the folder already exists.
                Directory.CreateDirectory(settingsDir);
                
                // The file is reloaded and rewritten for every set, so keys other than this one
                // are kept.
                var settings = LoadSettings();
                settings[key] = value;
                SaveSettings(settings);
            }
            catch (Exception ex)
            {
                // 记录错误但不要让插件崩溃
                System.Console.WriteLine("保存设置时发生错误: " + ex.Message);
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            try
            {
                if (!File.Exists(SettingsFilePath))
                    return defaultValue;

                var settings = LoadSettings();
                return settings.TryGetValue(key, out string value) ? value : defaultValue;
            }
            catch (Exception ex)
            {
                // 记录错误并返回默认值
                System.Console.WriteLine("读取设置时发生错误: " + ex.Message);
                return defaultValue;
            }
        }

        private static Dictionary<string, string> LoadSettings()
        {
            try
            {
                if (!File.Exists(SettingsFilePath))
                    return new Dictionary<string, string>();

                var content = File.ReadAllText(SettingsFilePath);
                if (string.IsNullOrEmpty(content))
                    return new Dictionary<string, string>();

                // Splits the text on '\n' and keeps lines containing '='. Each line is split only
                // at its first '=', so "a=b=c" gives key "a" and value "b=c". A repeated key makes
                // ToDictionary throw, and the catch below handles it.
                return content.Split('\n')
                    .Where(line => !string.IsNullOrEmpty(line) && line.Contains('='))
                    .Select(line => line.Split(new[] { '=' }, 2))
                    .ToDictionary(parts => parts[0], parts => parts[1]);
            }
            catch
            {
                // Any read or parse error yields an empty dictionary, so the next SetString writes
                // a file containing only the new key.
                return new System.Collections.Generic.Dictionary<string, string>();
            }
        }

        private static void SaveSettings(Dictionary<string, string> settings)
        {
            try
            {
                // 将设置转换为字符串并保存到文件
                var content = string.Join("\n", settings.Select(kvp => kvp.Key + "=" + kvp.Value));
                // Overwrites the entire file with the current dictionary.
                File.WriteAllText(SettingsFilePath, content);
            }
            catch (Exception ex)
            {
                Console.WriteLine("保存设置时发生错误: " + ex.Message);
            }
        }
    }
}
