/*
 * Describes a portfolio cache file by splitting its name on underscores into a display label and
 * an update time.
 */
using System;

namespace DordeRo.Domain.Data
{
    public class PortfolioCacheFile
    {
        public string FileName { get; set; }
        public string DisplayName { get; set; }
        public DateTime Date { get; set; }

        public PortfolioCacheFile(string fileName)
        {
            FileName = fileName;
            // The name must split into at least six parts or the indexing below throws. Part 0
            // selects the type, part 2 holds the timeframes, parts 3 and 4 the range, and part 5
            // the update stamp.
            string[] data = fileName.Split('_');
            string ptype = "";
            // A prefix other than these two leaves the type label empty.
            if (data[0] == "PCache")
            {
                ptype = "xml";
            }
            if (data[0] == "ZeroPCache")
            {
                ptype = "zero";
            }

            DisplayName = $"{ptype} Timeframes: {data[2]} Updated: {data[5]} From: {data[3]} To: {data[4]}";


            // Part 5 must match this pattern exactly or ParseExact throws FormatException; passing
            // a null provider makes it use the current culture.
            Date = DateTime.ParseExact(data[5], "yyyy-MM-dd HH'-'mm'-'ss", null);
        }
    }
}
