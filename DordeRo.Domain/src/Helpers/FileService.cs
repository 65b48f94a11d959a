/*
 * Static file helpers: writing a list of objects as a semicolon-separated CSV by reflection,
 * writing and reading whole text files, listing files by extension, and creating folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace DordeRo.Domain.Helpers
{
    public static class FileService
    {
        /// <summary>
        /// The header row lists the public instance properties of T, the static element type. Each
        /// row writes each property's ToString value, with null as empty and any ";" replaced by
        /// "." so a value cannot split into two columns.
        /// </summary>
        public static void ListToCSV<T>(IEnumerable<T> items, string path)
        {
            Type itemType = typeof(T);
            var props = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            var dir = new FileInfo(path).Directory.FullName;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // This StreamWriter constructor overwrites any existing file at path.
            using (var writer = new StreamWriter(path))
            {
                writer.WriteLine(string.Join(";", props.Select(p => p.Name)));

                foreach (var item in items)
                {
                    writer.WriteLine(string.Join(";", props.Select(p => (p.GetValue(item, null) ?? string.Empty).ToString().Replace(";", "."))));
                }
            }
        }

        public static void CreateSimpleTextFile(string path, string text)
        {
            // Creates the folder if needed, deletes any old file, then writes the text. Any
            // exception in these steps is caught and dropped.
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }

                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                using (StreamWriter sw = File.CreateText(path))
                {
                    sw.Write(text);
                }
            }
            catch (Exception ex)
            {

            }
        }

        public static string ReadJSONFile(string path)
        {
            string json;
            using (StreamReader r = new StreamReader(path))
            {
                json = r.ReadToEnd();
            }

            return json;
        }

        public static List<string> GetAllFilesInDir(string dir, string[] extensions, SearchOption searchOpt = SearchOption.TopDirectoryOnly)
        {
            var files = new List<string>();

            if (extensions.Length > 0)
            {
                foreach (var ext in extensions)
                {
                    // Each extension is turned into a pattern, so ".csv" becomes "*.csv". A file
                    // that matches two of the given extensions is added twice.
                    files.AddRange(Directory.GetFiles(dir, "*" + ext, searchOpt));
                }
            }
            else
            {
                // An empty extensions array lists every file.
                files.AddRange(Directory.GetFiles(dir, "*", searchOpt));
            }

            return files;
        }

        public static void TryCreateDir(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
