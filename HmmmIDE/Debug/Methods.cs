/*
 * Implements each instruction as a static method acting on DebugService state. Each one either
 * moves PC on by one or sets it to a target. halt sets PC to -1, which ends the simulator loop.
 * Jump targets and call addresses are indexes into the simulator's instruction array.
 */
using System;

namespace HmmmIDE.Debug
{
    public class Methods
    {
        public static void halt()
        {
            DebugService.PC = -1;
        }

        public static void nop()
        {
            ++DebugService.PC;
        }

        public static void read(Register rX)
        {
            rX.Value = DebugService.Read();
            ++DebugService.PC;
        }

        public static void write(Register rx)
        {
            DebugService.Write(rx.Value);
            ++DebugService.PC;
        }

        public static void setn(Register rX, short n)
        {
            rX.Value = n;
            ++DebugService.PC;
        }

        public static void addn(Register rX, short n)
        {
            // A checked sum outside the short range (32767 + 1) throws OverflowException. Because
            // the call comes through DynamicInvoke, it reaches the simulator wrapped in
            // TargetInvocationException.
            rX.Value = checked ((short) (rX.Value + n));
            DebugService.PC = checked (DebugService.PC + 1);
        }

        public static void copy(Register rX, Register rY)
        {
            rX.Value = rY.Value;
            ++DebugService.PC;
        }

        public static void add(Register rX, Register rY, Register rZ)
        {
            rX.Value =checked ((short) (rY.Value + rZ.Value));
            DebugService.PC =checked (DebugService.PC + 1);
        }

        public static void sub(Register rX, Register rY, Register rZ)
        {
            rX.Value =checked ((short) (rY.Value - rZ.Value));
            DebugService.PC = checked (DebugService.PC + 1);
        }

        public static void neg(Register rX, Register rY)
        {
            // This is not checked, so negating -32768 wraps back to -32768.
            rX.Value = (short) -rY.Value;
            ++DebugService.PC;
        }

        public static void mul(Register rX, Register rY, Register rZ)
        {
            rX.Value = checked ((short) (rY.Value*rZ.Value));
            DebugService.PC = checked (DebugService.PC + 1);
        }

        public static void div(Register rX, Register rY, Register rZ)
        {
            // Integer division truncates toward zero (-7 / 2 gives -3), and a zero divisor throws
            // DivideByZeroException.
            rX.Value = (short) (rY.Value/rZ.Value);
            ++DebugService.PC; 
        }

        public static void mod(Register rX, Register rY, Register rZ)
        {
            // The remainder takes the dividend's sign, so -7 % 2 gives -1.
            rX.Value = (short) (rY.Value%rZ.Value);
            ++DebugService.PC;
        }

        public static void jumpn(short n)
        {
            DebugService.PC = n;
        }

        public static void jumpr(Register rX)
        {
            DebugService.PC = rX.Value;
        }

        public static void jeqzn(Register rX, short n)
        {
            // Jumps to n when the test holds and otherwise falls through to the next instruction;
            // the other conditional jumps work the same way.
            DebugService.PC = rX.Value == 0 ? n : DebugService.PC + 1;
        }

        public static void jnezn(Register rX, short n)
        {
            DebugService.PC = rX.Value != 0 ? n : DebugService.PC + 1;
        }

        public static void jgtzn(Register rX, short n)
        {
            DebugService.PC = rX.Value > 0 ? n : DebugService.PC + 1;
        }

        public static void jltzn(Register rX, short n)
        {
            DebugService.PC = rX.Value < 0 ? n : DebugService.PC + 1;
        }

        public static void calln(Register rX, short n)
        {
            // Saves the return index in rX so that a later jumpr rX resumes after the call; called
            // at PC 5, rX becomes 6.
            rX.Value = (short) (DebugService.PC + 1);
            DebugService.PC = n;
        }

        public static void loadn(Register rX, short n)
        {
            // Memory has 256 cells, so an address outside 0..255 throws IndexOutOfRangeException;
            // the same holds for the register-addressed forms.
            rX.Value = DebugService.Memory[n];
            ++DebugService.PC;
        }

        public static void storen(Register rX, short n)
        {
            DebugService.Memory[n] = rX.Value;
            ++DebugService.PC;
        }

        public static void loadr(Register rX, Register rY)
        {
            rX.Value = DebugService.Memory[rY.Value];
            ++DebugService.PC;
        }

        public static void storer(Register rX, Register rY)
        {
            DebugService.Memory[rY.Value] = rX.Value;
            ++DebugService.PC;
        }
    }
}
