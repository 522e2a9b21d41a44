using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class CsvParser
{
    // Parses a CSV string (e.g., Google Sheets export) into a 2D list
    public static List<List<string>> ParseCsvString(string csvString)
    {
        var rows = new List<List<string>>();
        using (var reader = new StringReader(csvString))
        {
            string line;
            bool isHeader = true;
            string multiLineBuffer = null;
            while ((line = reader.ReadLine()) != null)
            {
                if (isHeader) { isHeader = false; continue; }
                // If we are in a multi-line cell, append lines until quotes are balanced
                if (multiLineBuffer != null)
                {
                    multiLineBuffer += "\n" + line;
                    if (IsCompleteLine(multiLineBuffer))
                    {
                        var fields = ParseCsvLine(multiLineBuffer);
                        rows.Add(fields);
                        multiLineBuffer = null;
                    }
                    continue;
                }
                // Check if this line has unbalanced quotes (start of a multi-line cell)
                if (!IsCompleteLine(line))
                {
                    multiLineBuffer = line;
                    continue;
                }
                var normalFields = ParseCsvLine(line);
                rows.Add(normalFields);
            }
        }
        return rows;
    }

    // Returns true if the line has balanced quotes (not inside a multi-line cell)
    private static bool IsCompleteLine(string line)
    {
        int quoteCount = 0;
        for (int i = 0; i < line.Length; i++)
        {
            if (line[i] == '"')
            {
                // Escaped quotes come in pairs and keep the count balanced
                quoteCount++;
            }
        }
        return quoteCount % 2 == 0;
    }

    // Robustly parses a single CSV line, supporting quoted cells
    private static List<string> ParseCsvLine(string line)
    {
        var fields = new List<string>();
        bool inQuotes = false;
        string current = "";
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (inQuotes)
            {
                if (c == '"')
                {
                    if (i < line.Length - 1 && line[i + 1] == '"')
                    {
                        current += '"';
                        i++; // skip escaped quote
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    current += c;
                }
            }
            else
            {
                if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    fields.Add(current);
                    current = "";
                }
                else
                {
                    current += c;
                }
            }
        }
        fields.Add(current);
        return fields;
    }
}
