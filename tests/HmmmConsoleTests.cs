/*
 * Runs the built console assembler as a child process under mono in a fresh temporary directory,
 * writing to its standard input and reading its standard output one character at a time until an
 * expected prompt appears. Start takes the executable's path and the registry path from
 * AssemblyMetadata attributes on the test assembly and passes the registry path through
 * MONO_REGISTRY_PATH. Each ReadUntil call picks up where the previous one stopped, so tests call
 * it once per prompt, in order. Dispose deletes the directory and whatever the console wrote
 * there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace HmmmIDE.Tests
{
    // Runs the built HmmmConsole.exe under Mono, with Python found through the registry setting in stubs/.
    public class HmmmConsoleTests : IDisposable
    {
        /// <summary>
        /// One directory per test instance; the relative "prog.hmmm" argument resolves against it
        /// as the working directory.
        /// </summary>
        private readonly string _workingDirectory = Directory.CreateTempSubdirectory("hmmm").FullName;

        public void Dispose()
        {
            Directory.Delete(_workingDirectory, true);
        }

        private static string Setting(string key)
        {
            // Single throws when the key is missing or appears twice.
            return typeof(HmmmConsoleTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(attribute => attribute.Key == key).Value;
        }

        private Process Start(params string[] arguments)
        {
            var info = new ProcessStartInfo("mono")
            {
                WorkingDirectory = _workingDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            info.ArgumentList.Add(Setting("HmmmConsole"));
            foreach (string argument in arguments)
            {
                info.ArgumentList.Add(argument);
            }
            info.Environment["MONO_REGISTRY_PATH"] = Setting("Registry");
            return Process.Start(info);
        }

        // Reads until the output ends with the text, or gives up after 30 seconds.
        private static string ReadUntil(Process process, string text)
        {
            var output = new StringBuilder();
            Task reading = Task.Run(() =>
            {
                int c;
                // EndsWith is checked before each Read, so reading stops right after the text and
                // later output stays for the next call; Read returns -1 at end of stream, which
                // also ends the loop.
                while (!output.ToString().EndsWith(text) && (c = process.StandardOutput.Read()) >= 0)
                {
                    output.Append((char) c);
                }
            });
            if (!reading.Wait(TimeSpan.FromSeconds(30)))
            {
                // Killing the process tree closes its output, which ends the blocked Read so the
                // second Wait can return.
                process.Kill(true);
                reading.Wait();
            }
            return output.ToString();
        }

        [Fact]
        public void AssemblesAndRunsAProgram()
        {
            File.WriteAllText(Path.Combine(_workingDirectory, "prog.hmmm"),
                "# product of two numbers\n0 read r1\n1 read r2\n2 mul r3, r1, r2\n3 write r3\n4 halt\n");
            using (Process console = Start("prog.hmmm"))
            {
                // Everything up to the run prompt is returned, including the assembler's report.
                Assert.Contains("Assembly successful", ReadUntil(console, "Do you want to run the assembly? Y/N\n"));
                console.StandardInput.WriteLine("y");
                ReadUntil(console, "Enter number: ");
                console.StandardInput.WriteLine("6");
                ReadUntil(console, "Enter number: ");
                console.StandardInput.WriteLine("7");
                // Comparing the whole string shows nothing else was printed between the last
                // prompt and the product.
                Assert.Equal("42\n", ReadUntil(console, "42\n"));
                // Closing input before WaitForExit keeps the console from waiting on more lines.
                console.StandardInput.Close();
                Assert.True(console.WaitForExit(30000));
            }
        }

        [Fact]
        public void SaysSomethingIsWrongWithoutAFile()
        {
            using (Process console = Start())
            {
                // Input is closed at once so the console cannot block on a read.
                console.StandardInput.Close();

                Assert.Equal("Something is wrong. Did you just open it directly?\n", ReadUntil(console, "?\n"));
            }
        }
    }
}
