/*
 * Runs the built C1FileDeleter program as a child process with two -f arguments that name temp
 * files. It checks for exit code 0, for deletion of only the last file, and that the first is left
 * in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace C1FileDeleter.Tests
{
    public class C1FileDeleterTests
    {
        [Fact]
        public void DeletesTheFileOfTheLastFArgument()
        {
            string first = Path.GetTempFileName();
            string last = Path.GetTempFileName();
            try
            {
                var start = new ProcessStartInfo("dotnet");
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "C1FileDeleter.dll"));
                // The flag and the path form one argument with no space between them.
                start.ArgumentList.Add("-f" + first);
                start.ArgumentList.Add("-f" + last);
                using (Process process = Process.Start(start))
                {
                    // After 30 seconds this fails the test instead of letting it hang.
                    Assert.True(process.WaitForExit(30000));
                    Assert.Equal(0, process.ExitCode);
                }
                Assert.False(File.Exists(last));
                Assert.True(File.Exists(first));
            }
            finally
            {
                // File.Delete does not throw for a missing file, so cleanup works whichever file
                // is gone.
                File.Delete(first);
                File.Delete(last);
            }
        }
    }
}
