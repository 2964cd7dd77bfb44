/*
 * Drives the debugger's Simulator without a window by wiring DebugService's static output and
 * input events to a list and a queue of answers, then checks what a program writes and which lines
 * the simulator reports. Run loads the syntax tables, turns each source line into an Instruction
 * numbered from 1, attaches the handlers, starts the simulator, clears ShouldStop, signals
 * _ShouldContinue, and waits for SimulationFinished. The handlers are detached in finally because
 * the events are static and would otherwise fire into later tests. xUnit builds a new instance per
 * test, so _output and _linesToExecute start empty each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HmmmIDE.Debug;
using HmmmIDE.Intellisense;
using HmmmIDE.Syntax;
using Xunit;

// DebugService is static: these tests must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HmmmIDE.Tests
{
    public class DebuggerTests
    {
        /// <summary>
        /// Values written by the program, in order; error messages arrive here too, as the last
        /// entry.
        /// </summary>
        private readonly List<string> _output = new List<string>();
        /// <summary>
        /// Filled from CommandExecuted; each entry is the line to run next after a step.
        /// </summary>
        private readonly List<int> _linesToExecute = new List<int>();

        // Does the Debugger window's part: the Terminal's answers and output, the line
        // indicator, and the Execute To End button.
        private void Run(string program, params string[] inputs)
        {
            SyntaxManager.Load();
            Instruction[] instructions = program.Split('\n')
                .Select((text, index) => new Instruction(text, index + 1)).ToArray();
            var answers = new Queue<string>(inputs);
            var finished = new ManualResetEventSlim();
            DebugService.OnIORequested onOutput = (sender, e) => _output.Add(e.Value);
            DebugService.OnInputRequested onInput = (sender, e) =>
            {
                // Answers go out in the order given; a read beyond them empties the queue and
                // Dequeue throws.
                DebugService.IOValue = answers.Dequeue();
                // IOValue is assigned before the event is set, so the answer is already in place
                // when it is signalled.
                DebugService._WaitForEnter.Set();
            };
            var simulator = new Simulator(instructions);
            DebugService.OutputRequested += onOutput;
            DebugService.InputRequested += onInput;
            try
            {
                simulator.CommandExecuted += (sender, e) => _linesToExecute.Add(e.LineNumber);
                simulator.SimulationFinished += (sender, e) => finished.Set();
                simulator.Run();
                DebugService.ShouldStop = false;
                simulator._ShouldContinue.Set();
                // The 20-second bound turns a hung simulation into a failed assertion instead of a
                // stuck run.
                Assert.True(finished.Wait(TimeSpan.FromSeconds(20)), "the simulation did not finish");
            }
            finally
            {
                DebugService.OutputRequested -= onOutput;
                DebugService.InputRequested -= onInput;
            }
        }

        [Fact]
        public void RunsAProgramThatReadsComputesAndWrites()
        {
            Run("0 read r1          # a\n" +
                "1 read r2          # b\n" +
                "2 copy r4 r2\n" +
                "3 setn r3 0\n" +
                "4 jeqzn r2, 8      # loop until b is used up\n" +
                "5 add r3, r3, r1\n" +
                "6 addn r2 -1\n" +
                "7 jumpn 4\n" +
                "8 write r3         # a * b\n" +
                "9 sub r5 r1 r4\n" +
                "10 write r5        # a - b\n" +
                "11 halt",
                "6", "7");

            // With a = 6 and b = 7 the loop adds 6 to r3 seven times, giving 42; r4 keeps the
            // original b, so r5 = 6 - 7 = -1.
            Assert.Equal(new[] { "42", "-1" }, _output);
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7, 8, 5 }, _linesToExecute.Take(8));
            Assert.Equal(12, _linesToExecute.Last());
        }

        /// <summary>
        /// Cases: no halt at the end, 32767 + 1 in a register, a jump back to the start with no
        /// exit, and setn without its number.
        /// </summary>
        [Theory]
        [InlineData("0 setn r1 1\n1 write r1", "Program halted. Did you forget to add halt?")]
        [InlineData("0 setn r1 32767\n1 addn r1 1\n2 halt", "Number Overflow")]
        [InlineData("0 nop\n1 jumpn 0\n2 halt", "Infinite loop reached. Program halted")]
        [InlineData("0 setn r1\n1 halt", "Two instructions in one line")]
        public void ReportsAnErrorAndFinishes(string program, string message)
        {
            Run(program);

            Assert.Equal(message, _output.Last());
        }
    }
}
