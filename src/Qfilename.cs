using System;
using System.IO;
using System.Windows.Forms;


namespace TorbeRel {
    class Qfilename {
		// Create a new functions object
		Functions fun = new Functions();
		
        public Qfilename(string file) {
            // Create an instance of StreamReader to read from a file
            StreamReader SR = new StreamReader(file);
            // Read the prompt
            string prompt = Utils.readString(SR);
            string currentFolder = Utils.readString(SR);
            string rootFolder = Utils.readString(SR);
            // 'multiselect'
            bool multiselect = SR.ReadLine() == "YES";
            // 'showhelp'
            bool showhelp = SR.ReadLine() == "OLD";
            string longfilter = SR.ReadLine();
            int filterlen = Convert.ToInt16(SR.ReadLine());
            // Read all items of filter to a string, separated by "|"
            string filter = "";
            for (int i = 0; i < filterlen; i++) {
                string st = Utils.readString(SR);
                if (i == 0) {
                    filter = st;
                }
                else {
                    filter = filter + "|" + st;
                }
            }
            // Close StreamReader
            SR.Close();
            // Create an instance of StreamWriter to write to a file
            StreamWriter SW = new StreamWriter(file);
            // show the openfiledialoguebox window
			Directory.SetCurrentDirectory(rootFolder);
			
			// Replies "-1" when the current folder cannot be entered, "-2" on any later failure
			// and "0" on cancel.
			try
			{
				try
				{
					// Try to change to current folder
					if (currentFolder != "") {
						Directory.SetCurrentDirectory(currentFolder);
					}
				}
				catch (Exception) {
					SW.WriteLine("-1 :");
					SW.Close();
					return;
				}
					
	            OpenFileDialog openFileDialog1 = new OpenFileDialog();
	            openFileDialog1.Title = prompt;
	            // This is taken from the working directory, so it is the current folder when one
	            // was given and the root otherwise.
	            openFileDialog1.InitialDirectory = Directory.GetCurrentDirectory();
	            openFileDialog1.Filter = filter;
	            openFileDialog1.FilterIndex = 0;
	            openFileDialog1.Multiselect = multiselect;
	            openFileDialog1.ShowHelp = showhelp;
	            // Set DialogResult property to specify how a form was closed
	            DialogResult result = openFileDialog1.ShowDialog();
	            openFileDialog1.Dispose();
	            // Cancel indicated if result is not DialogResult.OK
	            if (result == DialogResult.OK) {
	                // All selected files share one folder, so the first file's folder is written
	                // once. Each file then gives three quoted lines (full path, name without
	                // extension, extension without its dot), and a lone ":" ends the list.
	                string[] fileSplit = openFileDialog1.FileNames;
	                string folder = Path.GetDirectoryName(fileSplit[0]);
					SW.WriteLine(fileSplit.Length.ToString() + " :");
	                SW.WriteLine("'" + fun.handleQuotes(folder) + "' :");
	                foreach (string st in fileSplit) {
						// The . is removed with "replace"
						SW.WriteLine("'" + fun.handleQuotes(st) + "'");
	                    SW.WriteLine("'" + fun.handleQuotes(Path.GetFileNameWithoutExtension(st)) + "'");
	                    // The extension includes its leading dot, so ".txt" becomes "txt". A file
	                    // without an extension gives an empty string.
	                    SW.WriteLine("'" + fun.handleQuotes(Path.GetExtension(st).Replace(".", string.Empty)) + "'");
					}
	                SW.WriteLine(":");
	            }
	            else {
	                SW.WriteLine("0 :");
	            }
			}
			catch (Exception) {
				SW.WriteLine("-2 :");
			}
            SW.Close();
        }
    }
}
