using System;
using System.IO;

namespace TorbeRel
{
    public static class Program
    {
        /// <summary>
        /// Starts the command args[0] on the request file args[1]: TorbeRel.exe Command file
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Full path: Dirlist changes the current folder before it writes its reply
            string file = Path.GetFullPath(args[1]);
            switch (args[0])
            {
                case "Qtimedelay": new Qtimedelay(file); break;
                case "Qyesno": new Qyesno(file); break;
                case "Qmessage": new Qmessage(file); break;
                case "Qfilename": new Qfilename(file); break;
                case "Qdirectory": new Qdirectory(file); break;
                case "Qregistry": new Qregistry(file); break;
                case "Dirlist": new Dirlist(file); break;
                case "Permute": new Permute(file); break;
                case "Rgbconvert": new Rgbconvert(file); break;
                case "Rpls": new Rpls(file); break;
            }
        }
    }
}
