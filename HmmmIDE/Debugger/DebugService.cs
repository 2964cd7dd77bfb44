/*
 * Holds the simulator's static machine state: 256 words of memory, 16 registers, the program
 * counter and the stepping flag. Static events and an AutoResetEvent carry terminal I/O between
 * the simulator thread and the UI.
 */
using System;
using System.Linq;
using System.Threading;


namespace HmmmIDE.Debugger {
    public class DebugService {
        public class TerminalEventArg : EventArgs {
            public string Value {
                get;
                set;
            }
            public TerminalEventArg(string value) {
                Value = value;
            }
        }

        public delegate void OnIORequested(object sender, TerminalEventArg e);
        public static event OnIORequested OutputRequested;

        public delegate void OnInputRequested(object sender, EventArgs e);
        public static event OnInputRequested InputRequested;

        public static readonly AutoResetEvent _WaitForEnter =
                   new AutoResetEvent(false);

        public static short[] Memory;
        public static Register[] Registers;
        public static int PC {
            get;
            set;
        }
        public static bool ShouldStop {
            get;
            set;
        }
        public static string IOValue {
            get;
            set;
        }

        /// <summary>
        /// Resets all state. ShouldStop starts true, so a new run pauses before each instruction
        /// until it is released.
        /// </summary>
        public static void Initialize() {
            Memory = new short[256];
            Registers = new Register[16];
            for (int i = 0; i < 16; i++) {
                Registers[i] = new Register(i);
            }
            PC = 0;
            ShouldStop = true;
        }

        /// <summary>
        /// Needs at least one OutputRequested subscriber; invoking the event with none throws
        /// NullReferenceException.
        /// </summary>
        public static void Write(string text) {
            OutputRequested(typeof(DebugService), new TerminalEventArg(text));
        }

        public static void Write(short value) {
            OutputRequested(typeof(DebugService), new TerminalEventArg(value.ToString()));
        }

        /// <summary>
        /// Blocks the calling thread until a subscriber stores text in IOValue and sets
        /// _WaitForEnter. short.Parse throws if IOValue is not a valid short.
        /// </summary>
        public static short Read() {
            InputRequested(typeof(DebugService), EventArgs.Empty);
            _WaitForEnter.WaitOne();
            return short.Parse(IOValue);
        }

        /// <summary>
        /// Drops the first character and compares the rest with each register number as text. "r3"
        /// gives Registers[3], while "r03" or "r16" match nothing and ElementAt throws.
        /// </summary>
        public static Register GetRegisterByName(string name) {
            return Registers.Where(element => element.RegisterNumber.ToString() == name.Substring(1)).ElementAt(0);
        }
    }
}
