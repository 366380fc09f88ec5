/*
 * Writes lines to work.log in the current directory, overwriting earlier content at first use and
 * flushing each line.
 */
using System;
using System.IO;

namespace Support.sup
{
    public static class ssLogger
    {
        private static StreamWriter SW;

        static ssLogger()
        {
            SW = new StreamWriter("work.log");
        }

        public static void WriteMessage(String S)
        {
            SW.WriteLine(S);
            SW.Flush();
        }
    }
}
