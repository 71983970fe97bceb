using System.IO;

namespace TorbeRel
{
    public static class Utils
    {
        /// <summary>
        /// Reads the next line, a string written as 'text', and returns it without its enclosing quotes
        /// </summary>
        public static string readString(StreamReader SR)
        {
            string st = SR.ReadLine();
            if (st.Length >= 2 && st.StartsWith("'") && st.EndsWith("'"))
            {
                st = st.Substring(1, st.Length - 2);
            }
            return st;
        }
    }
}
