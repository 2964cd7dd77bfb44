/*
 * Runs the instructions on a background thread, pausing before each one while
 * DebugService.ShouldStop is true until _ShouldContinue is set. Each step parses the instruction
 * text into a command name and operands, looks up the matching delegate in a MethodManager and
 * invokes it; that method moves DebugService.PC. Errors end the run by writing a message through
 * DebugService.Write. Construction resets the shared DebugService state.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using HmmmIDE.Intellisense;

namespace HmmmIDE.Debugger
{
    public class Simulator
    {
        #region EventHandlers
        public class SimulatorEvent:EventArgs
        {
            public int LineNumber { get; set; }
            public int PC { get; set; }
            public SimulatorEvent(int linenumber,int pc)
            {
                this.LineNumber = linenumber;
                this.PC = pc;
            }
        }
        public delegate void OnCommandExecuted(SimulatorEvent e);
        public event OnCommandExecuted CommandExecutedHandler;
        public delegate void OnSimulationFinished();
        public event OnSimulationFinished SimulationFinishedHandler;
        /// <summary>
        /// Each Set lets exactly one waiting step proceed, then the event resets itself.
        /// </summary>
        public readonly AutoResetEvent _ShouldContinue = new AutoResetEvent(false);
        #endregion
        private Instruction[] mInstructions;
        public Simulator(Instruction[] instructions)
        {
            this.mInstructions = instructions;
            DebugService.Initialize();
        }
        /// <summary>
        /// Counts every instruction executed in a run, not repeats of any one jump. Executing a
        /// 1000th instruction ends the run with an error.
        /// </summary>
        private const int MaxRepeat = 1000;
        private Thread runThread;
        public void Stop()
        {
            // Interrupt raises ThreadInterruptedException the next time the thread blocks, such as
            // in the wait below, and the loop ends through the matching catch.
            if(runThread!=null&&runThread.IsAlive){
                runThread.Interrupt();
            }
        }
        void RunBackground()
        {
            int repeat = 0;
            try
            {

                MethodManager innerManager = new MethodManager();
                while (DebugService.PC != -1)
                {
                    if(DebugService.ShouldStop){
                    _ShouldContinue.WaitOne();
                    }
                    
                    // PC indexes mInstructions directly. Any other out-of-range value, besides
                    // exactly Length, throws IndexOutOfRangeException and is reported by the
                    // general catch.
                    object[] parameters = GetParameters(mInstructions[DebugService.PC].Text);
                    string methodName = (string)parameters[0];
                    object[] methodPara = new object[parameters.Length - 1];
                    Array.Copy(parameters, 1, methodPara, 0, parameters.Length - 1);
                    Delegate method = innerManager.GetMethod(methodName);
                    method.DynamicInvoke(methodPara);
                    repeat++;
                    if (DebugService.PC == mInstructions.Length)
                    {
                        throw new Exception("Program halted. Did you forget to add halt?");
                    }
                    if (repeat == MaxRepeat)
                    {
                        throw new Exception("Infinite loop reached. Program halted");
                    }
                    // Reports the next instruction to run, so the UI shows what the following
                    // release will execute.
                    if (DebugService.PC != -1)
                    {
                        CommandExecutedHandler(new SimulatorEvent(mInstructions[DebugService.PC].LineNumber, DebugService.PC));
                    }

                }
            }
            catch (ThreadInterruptedException)
            {
                _ShouldContinue.Dispose();
            }
            catch (OverflowException)
            {
                DebugService.Write("Number Overflow");
            }
            catch (System.Reflection.TargetInvocationException)
            {
                // DynamicInvoke wraps any exception thrown inside an instruction method, so
                // division by zero or a bad memory address also lands here.
                DebugService.Write("Number Overflow");
            }
            catch (Exception e)
            {
                DebugService.Write(e.Message);
            }
            finally
            {
                // Runs on every exit path, including Stop, so listeners learn that the run ended.
                SimulationFinishedHandler();

            }

        }
        public void Run()
        {
            runThread = new Thread(new ThreadStart(RunBackground));
            runThread.Start();
        }

        /// <summary>
        /// Exactly one command pattern must match; zero matches also throws this message. The
        /// matched text is split on commas, spaces and tabs. The first two tokens are skipped, and
        /// result[0] holds the command key. For later tokens "r1" and "5", the result is [key,
        /// register r1, (short)5].
        /// </summary>
        private object[] GetParameters(string code)
        {


            int found = 0;
            string lineCommand="";
            foreach (var item in Syntax.SyntaxManager.CommandRegex)
            {
                if (Regex.IsMatch(code, item.Value))
                {
                    found++;
                    lineCommand = item.Key;
                }
            }
            if (found != 1)
            {
                throw new Exception("Two instructions in one line");
            }

            Regex regex = new Regex(Syntax.SyntaxManager.CommandRegex[lineCommand]);
            code = regex.Match(code).Value;

            string[] strs = code.Split(new char[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            object[] result = new object[strs.Length - 1];
            for (int i = 2; i < strs.Length; i++)
            {
                // A token starting with 'r' is taken as a register. Others go to short.Parse,
                // which throws OverflowException for 40000; that exception is caught as "Number
                // Overflow".
                if (strs[i][0] == 'r')
                {
                    result[i - 1] = DebugService.GetRegisterByName(strs[i]);
                }
                else
                {
                    result[i - 1] = short.Parse(strs[i]);
                }
            }
            result[0] = lineCommand;
            foreach (var item in result)
            {
                if (item == null)
                {
                    throw new Exception("Syntax error at " + strs[0]);
                }
            }

            return result;
        }

    }
}
