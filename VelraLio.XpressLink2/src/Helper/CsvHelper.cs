/*
 * Splits text into rows on the line pattern, drops empty lines, then splits each row on the field
 * pattern and strips surrounding double quotes from every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelraLio.XpressLink2.Helper
{
    public class CsvHelper : List<string[]>
    {
        protected string Csv = string.Empty;

        public CsvHelper(string csv, string lineSeperator = "\n", string fieldSeparator = ",")
        {
            Csv = csv;
            // Both separators are regex patterns, so characters like | or . need escaping to be
            // matched literally.
            foreach (var line in Regex.Split(csv, lineSeperator).ToList().Where(s => !String.IsNullOrEmpty(s)))
            {
                var row = Regex.Split(line, fieldSeparator);

                for (var i = 0; i < row.Length; i++)
                {
                    row[i] = row[i].Trim('\"');
                }

                this.Add(row);
            }
        }
    }
}
