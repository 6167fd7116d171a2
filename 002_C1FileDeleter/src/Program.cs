/*
 * Deletes the file named by the -f argument, retrying on failure and setting exit code 1 if every
 * attempt fails.
 */
using System;
using System.Threading;
using System.IO;

namespace C1FileDeleter
{
    class Program
    {
        private static string _file = "";

        static void Main(string[] args)
        {
            ReadArgs(args);
            bool isDeleted = false;
            int tries = 0;
            // Allows at most 21 attempts, because tries is incremented before each one and checked
            // with <=, with a 5-second pause after each failure.
            while ((isDeleted == false) && (tries <= 20))
            {
                tries++;
                isDeleted = DeleteFile();
                if (isDeleted)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(5000);
                }
            }
            if (!isDeleted)
            {
                Console.Error.WriteLine("Could not delete " + _file);
                Environment.ExitCode = 1;
            }
        }

        private static bool DeleteFile()
        {
            bool success = false;
            // Any exception counts as a failure. File.Delete on a missing file returns normally,
            // so that case counts as success.
            try
            {
                File.Delete(_file);
                success = true;
            }
            catch {}
            return success;
        }

        private static void ReadArgs(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                // The path is the text directly after -f, so -fdata.txt gives data.txt. The last
                // such argument wins.
                if (args[i].StartsWith("-f"))
                {
                    _file = args[i].Substring(2);
                }
            }
        }
    }
}
