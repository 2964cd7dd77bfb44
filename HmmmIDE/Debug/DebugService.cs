/*
 * Holds the simulated machine's shared state as static members: 256 memory cells, 16 registers,
 * the program counter and the step-mode flag. The instruction methods change this state and the
 * simulator reads it. Output and input go out as events. Read raises InputRequested and then
 * blocks the calling thread on _WaitForEnter until a handler puts text in IOValue and signals it.
 * Initialize must run before any register or memory access.
 */
using System;
using System.Linq;
using System.Threading;

namespace HmmmIDE.Debug
{
    public static class DebugService
      {
          public class TerminalEventArgs : EventArgs
          {
              public string Value { get; set; }
              public TerminalEventArgs(string value)
              {
                  Value = value;
              }
          }
          public delegate void OnIORequested(object sender, TerminalEventArgs e);
          public delegate void OnInputRequested(object sender, EventArgs e);
          public static int PC { get; set; }
          public static short[] Memory { get; set; }
          public static Register[] Registers { get; set; }
          
        public static event OnIORequested OutputRequested;  
        public static event OnInputRequested InputRequested;
         public static bool ShouldStop { get; set; }
          public static void Initialize()
          {
              Memory = new short[256];
              Registers = new Register[16];
              for (int i = 0; i < 16; i++)
              {
                  Registers[i] = new Register(i);
              }
              PC = 0;
              // Starting with true puts the simulator in step mode, so it waits on its
              // _ShouldContinue before every instruction.
              ShouldStop = true;
          }
          public static void Write(string text)
          {
              // A handler must be attached before any Write or Read call, because the events are
              // raised directly.
              OutputRequested(typeof (DebugService), new TerminalEventArgs(text));
          }
          public static void Write(short value)
          {
              OutputRequested(typeof (DebugService), new TerminalEventArgs(value.ToString()));
          }

          public static short Read()
          {
              InputRequested(typeof (DebugService), EventArgs.Empty);
              _WaitForEnter.WaitOne();
              // Terminal only sets IOValue after its own Int16.TryParse succeeds, so this parse
              // sees text that was already checked.
              return short.Parse(IOValue);
          }

          public static AutoResetEvent _WaitForEnter = new AutoResetEvent(false);
          public static string IOValue { get; set; }
          public static Register GetRegisterByName(string name)
          {
              // Matches on the text after the first character, so "r3" finds the register whose
              // number prints as "3". A name with no match makes ElementAt(0) throw.
              return
                  Registers.Where(element => element.RegisterNumber.ToString() == name.Substring(1)).ElementAt(0);
          }
      }
}
