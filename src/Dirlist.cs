/*
 * Reads a listing request from a text file, lists the matching files and subdirectories of one
 * directory, and overwrites the same file with the results. The constructor reads a working
 * directory, a search path, a case mode and a count of patterns with the patterns, then sets the
 * process current directory to the working directory and then to the search path. It leaves that
 * directory set, and the bare file names it later passes to File and FileInfo calls resolve
 * against it. Every name written out goes through CaseName and then Functions.handleQuotes before
 * being wrapped in single quotes.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace TorbeRel
{
    class Dirlist
    {
        Functions fun = new Functions();
        public Dirlist(string file)
        {
            // The same file is read first and overwritten afterwards, so the reader is closed
            // before a writer opens the file on both the failure and the success path.
            StreamReader sr = new StreamReader(file);
            string cwd = Utils.readString(sr);
            string searchpath = Utils.readString(sr);
            string tcase = sr.ReadLine();

            try
            {
                Directory.SetCurrentDirectory(cwd);
                // Setting cwd first lets a relative searchpath resolve against it, while an
                // absolute searchpath ignores it; if either call throws, control goes to the
                // catch.
                Directory.SetCurrentDirectory(searchpath);
            }
            catch
            {
                sr.Close();
                //Directory couldn't be opened! Directory not found!
                StreamWriter swr = new StreamWriter(file);
                // Failure output keeps the success layout: status 0, an empty quoted path, a
                // single count of 0, and empty file and subdirectory sections, each closed by ":".
                swr.WriteLine("0 :");
                swr.WriteLine("\'\' :");
                swr.WriteLine("0");
                swr.WriteLine(":");
                swr.WriteLine("0 : -- List of files");
                swr.WriteLine(":");
                swr.WriteLine("0 : -- List of Subdirectories");
                swr.WriteLine(":");
                swr.Close();
                return;

            }
            // Replaces the requested path with the resolved absolute current directory, which is
            // both written out and listed.
            searchpath = Directory.GetCurrentDirectory();

            int npaths = Convert.ToInt16(sr.ReadLine());
            List<int> ndirlist = new List<int>();
            List<string> filenames = new List<string>();
            // Files from all patterns go into one list in pattern order, and ndirlist keeps each
            // pattern's count so the list can be split apart again. For example, "*.txt" with 3
            // hits and a failing second pattern give counts 3 and -1 and three file records.
            for (int i = 0; i < npaths; i++)
            {
                string pattern = Utils.readString(sr);
                try
                {
                    string[] filePaths = Directory.GetFiles(searchpath, pattern);
                    ndirlist.Add(filePaths.Length);
                    foreach (string item in filePaths)
                    {
                        filenames.Add(Path.GetFileName(item));
                    }

                }
                catch (Exception)
                {

                    // -1 marks a pattern whose search threw, as distinct from a pattern with no
                    // matches, which gives 0.
                    ndirlist.Add(-1);
                }
            }
            sr.Close();
            StreamWriter sw = new StreamWriter(file);
            sw.WriteLine("1 :");
            sw.WriteLine("\'" + fun.handleQuotes(CaseName(searchpath, tcase)) + "\' :");
            foreach (int item in ndirlist)
            {
                sw.WriteLine(item);
            }
            sw.WriteLine(":");
            int nfiles = filenames.Count;
            sw.WriteLine(nfiles.ToString() + " : -- List of files");
            for (int i = 0; i < nfiles; i++)
            {
                // Each file record is seven lines: the cased name, the name without extension, the
                // extension without its dot, the size in KB, the date, the time and the attribute
                // flags.
                string name = CaseName(filenames[i], tcase);
                sw.WriteLine("\'" + fun.handleQuotes(name) + "\'");
                sw.WriteLine("\'" + fun.handleQuotes(Path.GetFileNameWithoutExtension(name)) + "\'");
                // The extension is taken from the uncased name and then cased on its own.
                string ext = Path.GetExtension(filenames[i]).Replace(".", String.Empty);
                sw.WriteLine("\'" + fun.handleQuotes(CaseName(ext, tcase)) + "\'");
                sw.WriteLine(GetSizeKb(filenames[i]));
                sw.WriteLine(String.Format("\'{0:dd-MM-yyyy}\'", File.GetLastWriteTime(filenames[i])));
                sw.WriteLine(String.Format("\'{0:HH:mm:ss}\'", File.GetLastWriteTime(filenames[i])));
                sw.WriteLine("\'" + GetAttribute(filenames[i]) + "\'");
            }
            sw.WriteLine(":");
            // Subdirectories are listed in full and are not filtered by the patterns.
            DirectoryInfo di = new DirectoryInfo(searchpath);
            DirectoryInfo[] directories = di.GetDirectories();
            sw.WriteLine(directories.Length.ToString() + " : -- List of Subdirectories");
            foreach (DirectoryInfo dir in directories)
            {
                sw.WriteLine("\'" + fun.handleQuotes(CaseName(dir.Name, tcase)) + "\'");
            }
            sw.WriteLine(":");

            sw.Close();
        }

        /// <summary>
        /// Builds a four-character flag string in the fixed order read-only, archive, system,
        /// hidden, with "-" where a flag is clear; a read-only archived file gives "ra--".
        /// </summary>
        private string GetAttribute(string file)
        {
            FileAttributes attributes = File.GetAttributes(file);
            string[] sattr = { "-", "-", "-", "-" };
            if ((attributes & FileAttributes.ReadOnly) != 0)
                sattr[0] = "r";
            if ((attributes & FileAttributes.Archive) != 0)
                sattr[1] = "a";
            if ((attributes & FileAttributes.System) != 0)
                sattr[2] = "s";
            if ((attributes & FileAttributes.Hidden) != 0)
                sattr[3] = "h";
            return sattr[0] + sattr[1] + sattr[2] + sattr[3];
        }
        private string GetSize(string file)
        {
            string[] sizes = { "by", "Kb", "Mb", "Gb" };
            double len = new System.IO.FileInfo(file).Length;
            int order = 0;
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len = len / 1024;
            }
            string result = String.Format("{0:0.0} {1}", len, sizes[order]);
            return result;
        }

        private double GetSizeKb(string file)
        {
            // Divides the byte length by 1024 as a double, so 1536 bytes gives 1.5.
            return new System.IO.FileInfo(file).Length / 1024d;
        }

        /// <summary>
        /// Empty names return at once, so the TITLE branch never calls Substring on an empty
        /// string. A tcase other than the five listed values yields "" for any non-empty name.
        /// </summary>
        private string CaseName(string name, string tcase)
        {
            if (name == string.Empty)
            {
                return name;
            }
            string result = "";
            if (tcase == "GIVEN")
            {
                result = name;
            }
            else if (tcase == "LOWER")
            {
                result = name.ToLower();
            }
            else if (tcase == "UPPER")
            {
                result = name.ToUpper();
            }
            else if (tcase == "CHANGED")
            {
                result = "";
                int len = name.Length;
                for (int i = 0; i < len; i++)
                {
                    string chr = name.Substring(i, 1);
                    // A character with no case equals its own uppercase form and is unchanged by
                    // ToLower, so "aB1" becomes "Ab1".
                    if (chr.ToUpper() == chr)
                    {
                        result = result + chr.ToLower();
                    }
                    else
                    {
                        result = result + chr.ToUpper();
                    }
                }
            }
            else if (tcase == "TITLE")
            {
                // Capitalises only the first character of the whole name, so "mYFILE.TXT" gives
                // "Myfile.txt".
                result = name.Substring(0, 1).ToUpper() + name.Substring(1).ToLower();
            }

            return result;
        }


    }
}
