/*
 * Runs an instruction array on a background thread. Each step can wait on _ShouldContinue in step
 * mode, then parses the instruction at PC into a command and arguments. It looks up that command's
 * delegate and invokes it. After each step, CommandExecuted reports the line and PC of the next
 * instruction. The run ends on halt, on the step limit or on any error, and SimulationFinished is
 * raised in every case.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

using HmmmIDE.Intellisense;
using HmmmIDE.Syntax;

namespace HmmmIDE.Debug
{
    public class Simulator
    {
        public class SimulatorEventArgs : EventArgs
        {
            public int LineNumber { get; set; }

            public int PC { get; set; }

            public SimulatorEventArgs(int linenumber, int pc)
            {
                LineNumber = linenumber;
                PC = pc;
            }
        }

        private Instruction[] mInstructions;
        /// <summary>
        /// Caps the total number of instructions executed, repeats included, so a run of 1000 steps
        /// ends with the infinite-loop message.
        /// </summary>
        private const int MaxRepeat = 1000;
        private Thread runThread;

        public delegate void OnCommandExecutedHandler(object sender, SimulatorEventArgs e);

        public delegate void OnSimulationFinishedHandler(object sender, EventArgs e);

        public event OnCommandExecutedHandler CommandExecuted;
        public event OnSimulationFinishedHandler SimulationFinished;
        /// <summary>
        /// While DebugService.ShouldStop is true, another thread must call Set once for each
        /// instruction to run.
        /// </summary>
        public readonly AutoResetEvent _ShouldContinue = new AutoResetEvent(false);

        public Simulator(Instruction[] instructions)
        {
            mInstructions = instructions;
            // Resets memory, registers and PC, and turns on step mode, for every new simulator.
            DebugService.Initialize();
        }

        public void Stop()
        {
            if (runThread != null && runThread.IsAlive)
            {
                // The interrupt surfaces as ThreadInterruptedException when the run thread blocks
                // or is already blocked, including inside DebugService.Read.
                runThread.Interrupt();
            }
        }

        private void RunBackground()
        {
            int i = 0;
            try
            {
                MethodManager mm = new MethodManager();
                while (DebugService.PC != -1)
                {
                    if (DebugService.ShouldStop)
                    {
                        _ShouldContinue.WaitOne();
                    }
                    // PC is an index into mInstructions, so a jump past the end throws, and the
                    // general handler prints that message.
                    object[] parameters = GetParameters(mInstructions[DebugService.PC].Text);
                    String functionName = (String) parameters[0];
                    object[] functionParameters = new object[parameters.Length - 1];
                    // Splits off the command name, so ["add", r1, r2, r3] gives the name "add" and
                    // the arguments [r1, r2, r3].
                    Array.Copy(parameters, 1, functionParameters, 0, parameters.Length - 1);
                    Delegate del = mm.GetMethod(functionName);
                    // DynamicInvoke wraps whatever the instruction throws in
                    // TargetInvocationException, and that is reported as "Number Overflow"
                    // whatever its cause.
                    del.DynamicInvoke(functionParameters);
                    ++i;
                  
                    // PC equals the array length only when the last instruction was passed without
                    // a halt.
                    if (DebugService.PC == mInstructions.Length)
                    {
                        throw new Exception("Program halted. Did you forget to add halt?");
                    }
                    if (i == MaxRepeat)
                    {
                        throw new Exception("Infinite loop reached. Program halted");
                    }
                    if (DebugService.PC != -1)
                    {
                        CommandExecuted(this, new SimulatorEventArgs(mInstructions[DebugService.PC].LineNumber, DebugService.PC));
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                // After an interrupt, _ShouldContinue is disposed, so later Set calls on it throw
                // ObjectDisposedException.
                _ShouldContinue.Dispose();
            }
            catch (OverflowException)
            {
                DebugService.Write("Number Overflow");
            }
            catch (TargetInvocationException)
            {
                DebugService.Write("Number Overflow");
            }
            catch (Exception exception)
            {
                DebugService.Write(exception.Message);
            }
            finally
            {
                // Raised on halt, on errors and after interruption alike.
                SimulationFinished(this, EventArgs.Empty);
            }
        }

        public void Run()
        {
            runThread = new Thread(RunBackground);
            runThread.Start();
        }

        private object[] GetParameters(string code)
        {
            // Exactly one command regex must match. Zero matches also throws, with the same
            // message.
            int matches = 0;
            string command = "";
            foreach (var pair in SyntaxManager.CommandRegex)
            {
                if (Regex.IsMatch(code, pair.Value))
                {
                    ++matches;
                    command = pair.Key;
                }
            }
            if (matches != 1)
            {
                throw new Exception("Two instructions in one line");
            }
            var regex = new Regex(SyntaxManager.CommandRegex[command]);
            code = regex.Match(code).Value;
            // Tokens 0 and 1 are not converted. result[0] takes the matched key, and token i, for
            // i of 2 or more, fills result[i-1]. "0 setn r1 5" gives ["setn", r1, (short)5].
            var parameters = code.Split(new[] {',', ' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
            object[] result = new object[parameters.Length - 1];
            for (int i = 2; i < parameters.Length; i++)
            {
                if (parameters[i][0] == 'r')
                {
                    result[i - 1] = DebugService.GetRegisterByName(parameters[i]);
                }
                else
                {
                    // A number outside -32768..32767 throws OverflowException here, outside
                    // DynamicInvoke, and RunBackground reports it as "Number Overflow".
                    result[i - 1] = Int16.Parse(parameters[i]);
                }
            }
            result[0] = command;
            foreach (var item in result)
            {
                if (item == null)
                {
                    throw new Exception("Syntax error at " + parameters[0]);
                }
            }
            return result;
        }
    }
}
