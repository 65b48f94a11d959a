using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Conversions used by the database code: lists to tables for bulk copy, objects to and from
    /// XML text.
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>
        /// One column per public instance property of T, in declaration order and named after it;
        /// one row per item, null values as DBNull.
        /// </summary>
        public static DataTable AsDataTable<T>(this IEnumerable<T> items)
        {
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            DataTable table = new DataTable();
            foreach (PropertyInfo prop in props)
            {
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            foreach (T item in items)
            {
                object[] values = new object[props.Length];
                for (int i = 0; i < props.Length; i++)
                {
                    values[i] = props[i].GetValue(item, null) ?? DBNull.Value;
                }
                table.Rows.Add(values);
            }

            return table;
        }

        public static string SerializeToXml<T>(this T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeFromXml<T>(this string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
