/*
 * Writes lists of objects to delimited text files and exports a Telerik RadGridView to a
 * user-chosen CSV file. Both WriteDataCSV overloads work the same way. Each opens a StreamWriter
 * (UTF-8 unless an encoding is given), writes one header line, then writes one line per item built
 * by reflecting over T's public properties. Each returns an Info carrying either a header failure
 * or the latest row failure. The overloads differ only in the header source: property names or a
 * caller-supplied list. ExportGridToCSV lets the grid export itself with the same semicolon
 * delimiter after the user picks a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Telerik.Windows.Controls;

namespace QualeBex.Core
{
    public class CSVHandler
    {
        // CSV-Handler
        // Export: Separation = ";"

        public static Info WriteDataCSV<T>(string filePath, List<T> data, bool append = false, char sep = ';', Encoding encoding = null)
        {
            // One builder is reused for the header and every row; the Clear after each write keeps
            // one line's text out of the next.
            StringBuilder sb = new StringBuilder();
            {
                Encoding encodingV;
                Info info = new Info();
                // A null encoding falls back to Encoding.UTF8, whose byte-order mark StreamWriter
                // writes at the start of a new file.
                if (encoding == null)
                {
                    encodingV = Encoding.UTF8;
                }
                else
                {
                    encodingV = encoding;
                }
                // With append false the file is created or emptied; with append true another
                // header line is added on every call.
                using (StreamWriter sw = new StreamWriter(filePath, append, encodingV))
                {
                    // An empty list makes First throw InvalidOperationException to the caller,
                    // after the file has already been opened.
                    T firstData = data.First();

                    // Write Header
                    typeof(T).GetProperties().ToList()
                        .ForEach(property => sb.Append(string.Format("\"{0}\"{1}", property.Name, sep)));
                    // A header failure returns at once, and the using block still disposes the
                    // writer.
                    try
                    {
                        sw.WriteLine(sb.ToString());
                    }
                    catch (Exception e)
                    {
                        info = new Info(e, "Failed to write Header");
                        Console.WriteLine(e.Message);
                        return info;
                    }
                    sb.Clear();

                    // Write Data
                    foreach (T d in data)
                    {
                        foreach (PropertyInfo property in typeof(T).GetProperties().ToList())
                        {
                            // Every value is quoted and followed by the separator, so lines end
                            // with a trailing separator: Id = 7 and Name = null with ';' give
                            // "7";""; because string.Format turns null into an empty string.
                            sb.Append(string.Format("\"{0}\"{1}", property.GetValue(d), sep));
                        }

                        // A failed row is recorded but the loop continues, so later rows may still
                        // be written and info holds only the last failure.
                        try
                        {
                            sw.WriteLine(sb.ToString());
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            info = new Info(e, "Failed to write Data");
                        }
                        sb.Clear();
                    }
                }
                return info;
            }
        }

        /// <summary>
        /// Writes the caller's header strings instead of property names. Alignment depends on one
        /// header per public property of T, in the same order, since nothing compares the two
        /// counts.
        /// </summary>
        public static Info WriteDataCSV<T>(string filePath, List<string> header, List<T> data, bool append = false, char sep = ';', Encoding encoding = null)
        {
            StringBuilder sb = new StringBuilder();
            {
                Encoding encodingV;
                Info info = new Info();
                if (encoding == null)
                {
                    encodingV = Encoding.UTF8;
                }
                else
                {
                    encodingV = encoding;
                }
                using (StreamWriter sw = new StreamWriter(filePath, append, encodingV))
                {
                    T firstData = data.First();

                    // Write Header
                    header.ForEach(head => sb.Append(string.Format("\"{0}\"{1}", head, sep)));
                    try
                    {
                        sw.WriteLine(sb.ToString());
                    }
                    catch (Exception e)
                    {
                        info = new Info(e, "Failed to write Header");
                        Console.WriteLine(e.Message);
                        return info;
                    }
                    sb.Clear();

                    // Write Data
                    data.ForEach(d =>
                    {
                        typeof(T).GetProperties().ToList()
                        .ForEach(property => sb.Append(string.Format("\"{0}\"{1}", property.GetValue(d), sep)));
                        try
                        {
                            sw.WriteLine(sb.ToString());
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            info = new Info(e, "Failed to write Data");
                        }
                        sb.Clear();
                    }
                   );

                }
                return info;
            }
        }

        // Export Datagrid according to current Data in it to CSV-File
        public static void ExportGridToCSV(RadGridView gridView)
        {
            // Export targets the file the user chooses; cancelling the dialog does nothing.
            string ext = "csv"; ;
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog()
            {
                DefaultExt = ext,
                Filter = string.Format("{1} files (*.{0})|*.{0}|All files (.)|.", ext, "CSV"),
                FilterIndex = 1
            };

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (System.IO.Stream stream = sfd.OpenFile())
                {
                    // Column headers and footers are exported, group footers are not, and ';'
                    // matches the WriteDataCSV default separator.
                    gridView.Export(stream, new GridViewCsvExportOptions()
                    {
                        Format = ExportFormat.Csv,
                        ShowColumnHeaders = true,
                        ShowColumnFooters = true,
                        ShowGroupFooters = false,
                        ColumnDelimiter = ";"
                    }
                    );

                    // Passing the directory path to Process.Start opens the folder holding the
                    // saved file in the system shell.
                    System.IO.FileInfo file = new System.IO.FileInfo(sfd.FileName);
                    System.Diagnostics.Process.Start(file.DirectoryName);
                }
            }
        }
    }
}
