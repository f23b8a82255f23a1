/*
 * Builds and maintains schema.ini sections that describe delimited text files, one section per
 * file. GetSchema builds a section from the file's header line using GetFields. CreateSchema
 * writes that section into the folder's schema.ini, replacing any earlier section for the same
 * file. getDelimiter reads the delimiter back out. Paths are joined with a backslash, and each
 * section header uses the file name alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TWS_Constants
{
    public class CsvSchema
    {
        #region public static method
        /// <summary>
        /// Every column is typed as 255-character text named after its header, with quotes removed.
        /// Example: a first line "Id";"Name" with delimiter ";" gives Col1="Id" Char Width 255 and
        /// Col2="Name" Char Width 255 after the five fixed lines.
        /// </summary>
        public static string[] GetSchema(string path, string filename, string delimiter)
        {
            string pathfile = path + "\\" + filename;
            List<string> result = new List<string>();

            result.Add("[" + Path.GetFileName(pathfile) + "]");
            result.Add("ColNameHeader=True");
            result.Add("Format=Delimited(" + delimiter + ")");
            result.Add("MaxScanRows=70");
            result.Add("CharacterSet=OEM");

            string[] fields = GetFields(path, filename, delimiter);
            for (int i = 0; i < fields.Length; i++)
            {
                result.Add("Col" + (i + 1) + "=\"" + fields[i].Replace("\"", "") + "\" Char Width 255");
            }
            return result.ToArray();
        }

        /// <summary>
        /// Reads only the first line of the file and splits it on each character of delimiter
        /// separately, so a multi-character delimiter splits on every one of its characters. Double
        /// quotes are stripped from each field.
        /// </summary>
        public static string[] GetFields(string path, string filename, string delimiter)
        {
            string pathfile = path + "\\" + filename;
            List<string> result = new List<string>();

            string line = string.Empty;
            string[] splitLine;
            using (StreamReader reader = new StreamReader(pathfile))
            {
                line = reader.ReadLine();
            }
            splitLine = line.Split(delimiter.ToCharArray());
            for (int i = 0; i < splitLine.Length; i++)
            {
                result.Add(splitLine[i].Replace("\"", ""));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Looks in the folder's schema.ini, not in the data file itself. Returns null when
        /// schema.ini does not exist or the file's section has no Delimited format line.
        /// </summary>
        public static string getDelimiter(string path, string filename)
        {
            string pathfile = path + "\\schema.ini";
            if (File.Exists(pathfile))
            {
                List<string> schema = new List<string>();
                using (StreamReader reader = new StreamReader(pathfile))
                {
                    bool gotit = false;
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        // Section headers are matched without regard to case, and any other header
                        // line ends the collected section.
                        if (line.ToLower() == "[" + filename.ToLower() + "]")
                        {
                            gotit = true;
                        }
                        else if (line.StartsWith("["))
                        {
                            gotit = false;
                        }
                        if (gotit)
                        {
                            schema.Add(line);
                        }
                    }
                }

                foreach (string line in schema)
                {
                    if (line.StartsWith("Format"))
                    {
                        string[] splitLine = line.Split('=');
                        if (splitLine[1].StartsWith("Delimited"))
                        {
                            // Takes the single character after "Delimited(", which sits at index
                            // 10. Example: "Format=Delimited(;)" gives ";", and only one character
                            // is ever returned.
                            return splitLine[1].Substring(10, 1);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates schema.ini with the given lines when the file is absent. Otherwise it cuts out
        /// the file's existing section, appends the new lines at the end, and rewrites the whole
        /// file.
        /// </summary>
        public static void CreateSchema(string path, string filename, string[] result)
        {
            string pathfile = path + "\\schema.ini";
            if (!File.Exists(pathfile))
            {
                using (StreamWriter writer = new StreamWriter(pathfile))
                {
                    foreach (string line in result)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
            else
            {
                //
                // il exist un schma d'arborescence
                // il faut distinguer les uns des autre
                //
                List<string> schema = new List<string>();
                using (StreamReader reader = new StreamReader(pathfile))
                {
                    while (reader.Peek() >= 0)
                    {
                        schema.Add(reader.ReadLine());
                    }
                }
                //
                // on enleve l'ancienne partie contenant la description
                //
                bool gotit = false;
                int line_nb = 0;
                int begin_nb = 0;
                int end_nb = 0;
                foreach (string line in schema)
                {
                    // This check runs before the header test, so the section's own header line
                    // does not close the section.
                    if (gotit && line.StartsWith("["))
                    {
                        end_nb = line_nb;
                        gotit = false;
                    }
                    if (line.ToLower() == "[" + filename.ToLower() + "]")
                    {
                        gotit = true;
                        begin_nb = line_nb;
                    }
                    line_nb++;
                    // A section that runs to the last line ends at the line count.
                    if (schema.Count==line_nb && gotit)
                    {
                        end_nb = line_nb;
                    }
                }

                // Each removal at begin_nb shifts later lines down, so end_nb minus begin_nb
                // removals delete the whole section. Example: with lines [A], a1, [F], f1, f2, [B]
                // and filename F, begin is 2 and end is 5, so three lines go and [A], a1, [B]
                // remain. With no matching section both values are 0 and nothing is removed.
                for (int i = begin_nb; i < end_nb; i++)
                {
                    schema.RemoveAt(begin_nb);
                }
                //
                // on rajoute la nouvelle 
                //
                schema.AddRange(result);
                //
                // on ouvre le fichier en supprimant le contenu
                //
                using (StreamWriter writer = new StreamWriter(pathfile))
                {
                    foreach (string line in schema)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }
        #endregion
    }
}
