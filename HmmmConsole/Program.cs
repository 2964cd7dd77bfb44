/*
 * Takes one argument, finds the Python interpreter through the registry's open command for Python
 * files, and runs hmmmAssembler.py from this program's folder, passing the argument on its
 * standard input and echoing its output. If that output contains "assembly successful" and the
 * user answers Y, it runs hmmmSimulator.py with -i in this console and waits for it. Every exit
 * path first waits for a line of input so the window stays open.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;

namespace HmmmConsole
{
    public class Program
    {
        private static string GetPythonPath()
        {
            RegistryKey commandKey = Registry.ClassesRoot.OpenSubKey("Python.File\\shell\\open\\command", false);
            if (commandKey != null)
            {
                string command = commandKey.GetValue("") as string;
                // Drops the leading quote and the quoted "%1" %* suffix, so "C:\Py\python.exe"
                // "%1" %* becomes C:\Py\python.exe; a command in any other shape keeps its extra
                // text.
                return command.Remove(0, 1).Replace("\" \"%1\" %*", "");
            }
            // An empty string means no handler is registered, and Main checks for exactly that.
            return "";
        }

        public static void Main(string[] args)
        {
            // The single argument is written to the assembler as one input line.
            if (args.Length != 1)
            {
                Console.WriteLine("Something is wrong. Did you just open it directly?");
                Console.ReadLine();
                return;
            }
            string location = Assembly.GetExecutingAssembly().Location;
            string pythonPath = GetPythonPath();
            if (pythonPath == "")
            {
                Console.WriteLine("Cannot find Python 3");
                Console.ReadLine();
                return;
            }
            string assemblerPath = Path.Combine(Path.GetDirectoryName(location), "hmmmAssembler.py");
            if (!File.Exists(assemblerPath))
            {
                Console.WriteLine("Assembler.py is missing.");
                Console.ReadLine();
                return;
            }
            ProcessStartInfo assemblerInfo = new ProcessStartInfo();
            assemblerInfo.FileName = pythonPath;
            // Quoting keeps a folder path with spaces as one argument.
            assemblerInfo.Arguments = "\"" + assemblerPath + "\"";
            assemblerInfo.UseShellExecute = false;
            // Output is captured to test it for the success text; input is redirected to hand over
            // args[0].
            assemblerInfo.RedirectStandardOutput = true;
            assemblerInfo.RedirectStandardInput = true;
            bool runSimulator = false;
            using (Process assembler = Process.Start(assemblerInfo))
            {
                using (StreamReader output = assembler.StandardOutput)
                {
                    assembler.StandardInput.WriteLine(args[0]);
                    // Blocks until the assembler closes its output stream.
                    string result = output.ReadToEnd();
                    Console.Write(result);
                    if (result.ToLower().Contains("assembly successful"))
                    {
                        Console.WriteLine("Do you want to run the assembly? Y/N");
                        if (Console.ReadLine().ToLower() == "y")
                        {
                            runSimulator = true;
                        }
                    }
                }
            }
            if (runSimulator)
            {
                string simulatorPath = Path.Combine(Path.GetDirectoryName(location), "hmmmSimulator.py");
                if (!File.Exists(simulatorPath))
                {
                    Console.WriteLine("Simulator.py is missing.");
                    Console.ReadLine();
                    return;
                }
                ProcessStartInfo simulatorInfo = new ProcessStartInfo();
                simulatorInfo.FileName = pythonPath;
                // Without redirection, the simulator reads and writes this console directly.
                simulatorInfo.UseShellExecute = false;
                simulatorInfo.Arguments = "\"" + simulatorPath + "\" -i";
                using (Process simulator = Process.Start(simulatorInfo))
                {
                    simulator.WaitForExit();
                }
            }
            Console.ReadLine();
        }
    }
}
