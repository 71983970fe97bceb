using System;
using System.IO;
using System.Windows.Forms;

namespace TorbeRel {
	/// <summary>
	/// Opens up a message box
	/// </summary>
	public class Qyesno {
		/// <summary>
		/// Constructor. Reads information from input file (file) and saves the answer to specified output file.
		/// </summary>
		public Qyesno(string file) {
            // Create an instance of StreamReader to read from a file
            StreamReader SR = new StreamReader(file);
            // 'caption'
            string caption = Utils.readString(SR);
            // the text displayed in the message box
            int mlen = Convert.ToInt16(SR.ReadLine());
            string message = "";
			// The message to be displayed is set up, taking line breaks and tabs
			// in consideration
            for (int i = 0; i < mlen; i++) {
                // "@hrt" and "@tab" become newline and tab, and items are joined directly with no
                // separator.
                string st = Utils.readString(SR);
				st = st.Replace("@hrt", "\n");
                st = st.Replace("@tab", "\t");
                if (i == 0) {
                    message = st;
                }
                else {
                    message += st;
                }
            }
            // Button type
            string butt = SR.ReadLine();
            // Find out which buttons will be in the Message Box
            MessageBoxButtons message_Buttons = (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), butt, true);
            // Icon
            MessageBoxIcon message_Icon = (MessageBoxIcon)Enum.Parse(typeof(MessageBoxIcon), SR.ReadLine(), true);
            // Close StreamReader
            SR.Close();

			// Determine what message box to display
			DialogResult result = MessageBox.Show(message, caption, message_Buttons, message_Icon);

            StreamWriter SW = new StreamWriter(file);
			// Cancel gives -1, No gives 0, and Yes or OK gives 1. Any other result (Abort, Retry,
			// Ignore) writes nothing, leaving the file empty because the writer already truncated
			// it.
			if (result == DialogResult.Cancel)			SW.WriteLine("-1 :"); //Cancel
            else if (result == DialogResult.No)			SW.WriteLine("0 :"); //No
            else if (result == DialogResult.Yes || result == DialogResult.OK)			SW.WriteLine("1 :"); //Yes or OK
            SW.Close();
		}
	}
}
