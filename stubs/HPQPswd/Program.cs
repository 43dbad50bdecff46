// Stand-in for the BIOS password tool HPQPswd.exe (outside code, not available here).
// Usage: HPQPswd.exe /s /p"<password>" /f"<file>"  (/s: silent). Writes the password's UTF-16LE
// bytes to <file>. Exit code 0 on success, 1 for missing arguments, 2 when the file can't be written.
using System;
using System.IO;
using System.Text;

namespace HPQPswd
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string password = null;
            string file = null;
            bool silent = false;
            foreach (string arg in args)
            {
                if (arg.Equals("/s", StringComparison.OrdinalIgnoreCase))
                {
                    silent = true;
                }
                else if (arg.StartsWith("/p", StringComparison.OrdinalIgnoreCase))
                {
                    password = arg.Substring(2).Trim('"');
                }
                else if (arg.StartsWith("/f", StringComparison.OrdinalIgnoreCase))
                {
                    file = arg.Substring(2).Trim('"');
                }
            }

            if (password == null || string.IsNullOrEmpty(file))
            {
                if (!silent)
                {
                    Console.Error.WriteLine("usage: HPQPswd.exe /s /p\"<password>\" /f\"<file>\"");
                }
                return 1;
            }

            try
            {
                File.WriteAllBytes(file, Encoding.Unicode.GetBytes(password));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                if (!silent)
                {
                    Console.Error.WriteLine(e.Message);
                }
                return 2;
            }
            return 0;
        }
    }
}
