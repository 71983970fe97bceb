/*
 * Reads a folder-picking request from a text file, shows a folder dialog, and overwrites the same
 * file with a status line and, on success, the quoted chosen path. A non-empty root folder sends
 * the request through the shell BrowseForFolder route in ShowFBD; otherwise FolderBrowserDialog is
 * used. Status codes are -1 for an unreachable root folder, -2 for an unreachable current folder,
 * -3 for other failures, 0 for cancel and 1 for a chosen folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;


namespace TorbeRel
{
    class Qdirectory
    {
		// Create a new functions object
		Functions fun = new Functions();
		
        public Qdirectory(string file)
        {
            StreamReader SR = new StreamReader(file);
			// The first character is dropped from the title, root folder and current folder lines,
			// while the initial folder line is used as read.
			string title = Utils.readString(SR).Substring(1);
            string initFolder = Utils.readString(SR);
            string rootFolder = Utils.readString(SR).Substring(1);
            string currentFolder = Utils.readString(SR).Substring(1);
            string newfolderButton = SR.ReadLine();
			bool nsButton = true;
			if (newfolderButton == "NO") nsButton = false;
    		SR.Close();
            // Opening the writer truncates the input file, so all reading must finish and the
            // reader must be closed first.
            StreamWriter SW = new StreamWriter(file);

            string folder = "";
            try
            {
                Directory.SetCurrentDirectory(initFolder);
                if (rootFolder != "")
                {
                    try
                    {
                        if (rootFolder != "") Directory.SetCurrentDirectory(rootFolder);
                    }
                    catch (Exception)
                    {
                        SW.WriteLine("-1 :");
                        SW.Close();
                        return;
                    }
                    folder = ShowFBD(title, rootFolder, nsButton);
                }
                else
                {
                    try
                    {
                        if (currentFolder != "") Directory.SetCurrentDirectory(currentFolder);
                    }
                    catch (Exception)
                    {
                        SW.WriteLine("-2 :");
                        SW.Close();
                        return;
                    }
                    FolderBrowserDialog FBD = new FolderBrowserDialog();
                    FBD.Description = title;
                    FBD.SelectedPath = currentFolder;
                    FBD.ShowNewFolderButton = nsButton;
                    DialogResult result = FBD.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        folder = FBD.SelectedPath;
                    }
                    else
                    {
                        // "*" marks a cancel here, the same marker that ShowFBD returns, and it
                        // becomes status 0 below.
                        folder = "*";
                    }
                    FBD.Dispose();
                }
            }
            catch (Exception)
            {
                SW.WriteLine("-3 :");
                SW.Close();
                return;
            }

            if (folder == "*")
            {
                SW.WriteLine("0 :");
            }
            else
			{
                SW.WriteLine("1 :");
				
				// remove the trailing "\"
				if (folder.EndsWith("\\"))
				{
					// The trailing backslash is stripped, so "C:\Data\" is written as "C:\Data".
					folder = folder.Substring(0,folder.Length - 1);
				}
                SW.WriteLine("'" + fun.handleQuotes(folder) + "' :");
			}				
            SW.Close();
        }

        // shows the folder dialog
        private string ShowFBD(string title, string rootFolder, bool newfolderButton)
        {
            const uint BIF_NONEWFOLDERBUTTON = 0x0200;
            string folder = "*";

            // Show folder browser with option to create new folder, if newfolderButton is true
            uint flag = 0;
            // The flag that hides the new-folder button (0x0200) is set only when that button is
            // not wanted.
            if (!newfolderButton) flag |= BIF_NONEWFOLDERBUTTON;
            Type t = Type.GetTypeFromProgID("Shell.Application");
            object o = Activator.CreateInstance(t);
            // The arguments are window handle 0, the title, the flags and the root folder that the
            // browse starts from.
            object f = t.InvokeMember("BrowseForFolder", System.Reflection.BindingFlags.InvokeMethod, null, o, new object[] { 0, title, flag, rootFolder });
            if (f != null)
            {
                StringBuilder fn = new StringBuilder();
                // The loop walks up ParentFolder from the selection and prepends each Title plus a
                // backslash, building a path such as "Desktop\Computer\Local Disk (C:)\Data\".
                for (; f != null; f = f.GetType().InvokeMember("ParentFolder", System.Reflection.BindingFlags.GetProperty, null, f, null))
                {
                    string name = f.GetType().InvokeMember("Title", System.Reflection.BindingFlags.GetProperty, null, f, null).ToString();
                    fn.Insert(0, String.Format(@"{0}\", name));
                }
                folder = fn.ToString();
                // That shell prefix is replaced with the first three characters of rootFolder,
                // such as "C:\", which gives "C:\Data\".
                folder = Regex.Replace(folder,@"Desktop\\Computer\\.*\(\w:\)\\",rootFolder.Substring(0,3));
            }
            return folder;
        }
    }
}
