using Newtonsoft.Json;
using System.IO;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Stores each named setting as one JSON file in Constants.Paths.SettingsFolder, e.g.
    /// Settings\sql.json. Members marked [JsonIgnore] are neither written nor read.
    /// </summary>
    public static class SettingsService
    {
        private static string GetPath(string name)
        {
            return Path.Combine(Constants.Paths.SettingsFolder, name + ".json");
        }

        /// <summary>
        /// Returns the defaults with the stored values laid over them, so values missing from the
        /// file keep their defaults; with no file the defaults come back unchanged.
        /// </summary>
        public static T LoadSettingsConfig<T>(string name, T defaults)
        {
            string path = GetPath(name);
            if (File.Exists(path))
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), defaults,
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            return defaults;
        }

        /// <summary>
        /// Null when nothing is stored under the name.
        /// </summary>
        public static T LoadConfig<T>(string name) where T : class
        {
            string path = GetPath(name);
            if (!File.Exists(path))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        /// <summary>
        /// Replaces whatever is stored under the name.
        /// </summary>
        public static void OverwriteConfig<T>(string name, T value)
        {
            Directory.CreateDirectory(Constants.Paths.SettingsFolder);
            File.WriteAllText(GetPath(name), JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
