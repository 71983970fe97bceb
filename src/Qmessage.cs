using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace TorbeRel {
	/// <summary>
	/// Opens up a message box
	/// </summary>
	public class Qmessage {
		/// <summary>
		/// Constructor. Reads information from input file (file) and deletes the file afterwards.
		/// </summary>
		public Qmessage(string file) {
            // Create an instance of StreamReader to read from a file
            StreamReader SR = new StreamReader(file);
            // 'caption'
            string caption = Utils.readString(SR) + "  -";
            // the text displayed in the message box
            int mlen = Convert.ToInt16(SR.ReadLine());
            string message ="";
			// The message to be displayed is set up, taking line breaks and tabs
			// in consideration
            for (int i = 0; i < mlen; i++) {
                string st = Utils.readString(SR);
				// Markers become line breaks and tabs. Items are joined with no separator, so
				// breaks come only from "@hrt".
				st = st.Replace("@hrt", "\n");
                st = st.Replace("@tab", "\t");
                if (i == 0) {
                    message = st;
                }
                else {
                    message += st;
                }
            }
            // Icon
            MessageBoxIcon message_Icon = (MessageBoxIcon)Enum.Parse(typeof(MessageBoxIcon), SR.ReadLine(), true);
			// Whether an open message box with the same caption is closed first
            string forced = SR.ReadLine();
			// Check time
			int waitms = 1000*Convert.ToInt16(SR.ReadLine());
            // Close StreamReader
            SR.Close();
            // The input file is deleted and no reply is written, so callers get nothing back.
            File.Delete(file);
            if (forced == "YES") {
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes) {
                    // The title must match the caption exactly, including the appended "  -"
                    // suffix.
                    if (process.MainWindowTitle == caption) {
                        process.Kill();
                    }
                }
            }
			
			// Determine what message box to display
 			if (waitms <= 0) {
				MessageBox.Show(message, caption, MessageBoxButtons.OK, message_Icon);
			} else {
				MessageBoxEx.Show(message, caption,MessageBoxButtons.OK,message_Icon,(uint)waitms);
			}
		}
	}
}
