using System;
using System.IO;
namespace TorbeRel {
	class Qtimedelay	{
		public Qtimedelay(string file) {
            // Create an instance of StreamReader to read from a file
            StreamReader SR = new StreamReader(file);
			// Get the specified number of seconds to wait 
			double tim = Convert.ToDouble(SR.ReadLine());
            // Close StreamReader
            SR.Close();
			
			// Fractional seconds round half to even, e.g. 1.2345 s gives 1234 ms.
			int ms = Convert.ToInt32(Math.Round(1000 * tim));
			System.Threading.Thread.Sleep(ms);
		}
	}
}
