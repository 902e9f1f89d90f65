/*
 * Writes log events to a comma-separated text file. Export creates or overwrites the file, writes
 * a header row and then one row per event. Every value goes through WriteCSVLine, which escapes
 * each cell with StringToCSVCell.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.SystemDebugLog;

namespace BelveTor.SystemDebugLog
{
    public static class LogEventCSV
    {
        /// <summary>
        /// A null cell becomes empty text. Other text is wrapped in double quotes only when it
        /// holds a comma, quote, CR or LF, and each embedded quote is doubled, so a"b becomes
        /// "a""b". Plain text passes through unchanged.
        /// </summary>
        private static string StringToCSVCell(string str)
        {
            if (str == null)
                return string.Empty;
            bool mustQuote = (str.Contains(",") || str.Contains("\"") || str.Contains("\r") || str.Contains("\n"));
            if (mustQuote)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\"");
                foreach (char nextChar in str)
                {
                    sb.Append(nextChar);
                    if (nextChar == '"')
                        sb.Append("\"");
                }
                sb.Append("\"");
                return sb.ToString();
            }

            return str;
        }

        /// <summary>
        /// Each cell, including the last, is followed by a comma, so a row of twelve cells ends
        /// with a twelfth comma before the line break.
        /// </summary>
        private static void WriteCSVLine(TextWriter writer, params string[] cells)
        {
            foreach (string cell in cells)
            {
                writer.Write(StringToCSVCell(cell));
                writer.Write(",");
            }

            writer.WriteLine();
        }

        /// <summary>
        /// The header row and the data rows list the same twelve columns in the same order, so a
        /// column added or moved in one call must be mirrored in the other. Text keys are
        /// translated through LanguageConverter. Numbers and the timestamp use ToString in the
        /// current culture.
        /// </summary>
        public static void Export(IEnumerable<LogEvent> events, string filename)
        {
            // Use natural Excel csv format
            using (var file = File.CreateText(filename))
            {
                // line 1
                WriteCSVLine(file,
                    "Boot Number", "Hour Count",
                    LanguageConverter.ConvertTextKey(TextKey.COLUMN_HEADER_TIME),
                    "Category", LanguageConverter.ConvertTextKey(TextKey.COLUMN_HEADER_SOURCE),
                    LanguageConverter.ConvertTextKey(TextKey.COLUMN_HEADER_EVENT_ID),
                    LanguageConverter.ConvertTextKey(TextKey.COLUMN_HEADER_SLOT_ID),
                    LanguageConverter.ConvertTextKey(TextKey.COLUMN_HEADER_TOOL_TYPE),
                    LanguageConverter.ConvertTextKey(TextKey.COLUMN_HEADER_TOOL_ID),
                    "Module", LanguageConverter.ConvertTextKey(TextKey.COLUMN_HEADER_CAPTION),
                    "Data");


                // An empty sequence leaves a file holding only the header row.
                foreach (var e in events)
                {
                    WriteCSVLine(file,
                        e.BootNumber.ToString(),
                        e.HourCount.ToString(),
                        e.Timestamp.ToString(),
                        LanguageConverter.ConvertTextKey(e.CategoryTextKey),
                        LanguageConverter.ConvertTextKey(e.SourceTextKey),
                        e.ID.ToString(),
                        e.SlotNumber.ToString(),
                        LanguageConverter.ConvertTextKey(e.ToolTypeTextKey),
                        e.ToolName,
                        e.Module,
                        LanguageConverter.ConvertTextKey(e.CaptionTextKey),
                        e.Data);
                }
            }
        }
    }
}
