#!/usr/bin/env python3
"""Stand-in for the HMMM Python simulator, which cannot be had on this machine.

HmmmConsole.exe starts it as `hmmmSimulator.py -i` in the working directory where
hmmmAssembler.py wrote out.b, and it runs that program on the console with the meaning that
HmmmIDE.Debug.Methods gives each instruction: 16 registers, 256 words of memory, 16-bit numbers.
"""
import os
import sys


class SimulationError(Exception):
    pass


def checked(value):
    if not -32768 <= value <= 32767:
        raise SimulationError("Number Overflow")
    return value


def wrapped(value):
    return (value + 32768) % 65536 - 32768


def address(value):
    if not 0 <= value < 256:
        raise SimulationError("Memory address %d does not exist" % value)
    return value


def quotient(dividend, divisor):
    """Integer division that truncates toward zero, as C# does."""
    if divisor == 0:
        raise SimulationError("Division by zero")
    result = abs(dividend) // abs(divisor)
    return result if (dividend < 0) == (divisor < 0) else -result


def read_number():
    while True:
        text = input("Enter number: ")
        try:
            return checked(int(text))
        except (ValueError, SimulationError):
            print("Please enter a number from -32768 to 32767.")


CONDITIONS = {"jeqzn": lambda x: x == 0, "jnezn": lambda x: x != 0,
              "jgtzn": lambda x: x > 0, "jltzn": lambda x: x < 0}


def run(program):
    reg = [0] * 16
    memory = [0] * 256
    pc = 0
    while pc != -1:
        if not 0 <= pc < len(program):
            raise SimulationError("Program halted. Did you forget to add halt?" if pc == len(program)
                                  else "There is no line %d to jump to" % pc)
        name, *operands = program[pc]
        r = [int(operand[1:]) for operand in operands if operand.startswith("r")]
        n = int(operands[-1]) if operands and not operands[-1].startswith("r") else None
        pc += 1
        if name == "halt":
            pc = -1
        elif name == "read":
            reg[r[0]] = read_number()
        elif name == "write":
            print(reg[r[0]])
        elif name == "setn":
            reg[r[0]] = n
        elif name == "addn":
            reg[r[0]] = checked(reg[r[0]] + n)
        elif name == "copy":
            reg[r[0]] = reg[r[1]]
        elif name == "add":
            reg[r[0]] = checked(reg[r[1]] + reg[r[2]])
        elif name == "sub":
            reg[r[0]] = checked(reg[r[1]] - reg[r[2]])
        elif name == "neg":
            reg[r[0]] = wrapped(-reg[r[1]])
        elif name == "mul":
            reg[r[0]] = checked(reg[r[1]] * reg[r[2]])
        elif name == "div":
            reg[r[0]] = wrapped(quotient(reg[r[1]], reg[r[2]]))
        elif name == "mod":
            reg[r[0]] = wrapped(reg[r[1]] - reg[r[2]] * quotient(reg[r[1]], reg[r[2]]))
        elif name == "jumpn":
            pc = n
        elif name == "jumpr":
            pc = reg[r[0]]
        elif name in CONDITIONS:
            if CONDITIONS[name](reg[r[0]]):
                pc = n
        elif name == "calln":
            reg[r[0]] = pc
            pc = n
        elif name == "loadn":
            reg[r[0]] = memory[address(n)]
        elif name == "storen":
            memory[address(n)] = reg[r[0]]
        elif name == "loadr":
            reg[r[0]] = memory[address(reg[r[1]])]
        elif name == "storer":
            memory[address(reg[r[1]])] = reg[r[0]]


def main():
    try:
        with open("out.b") as program:
            run([line.split() for line in program if line.strip()])
    except OSError:
        print("No assembled program (out.b) here: run hmmmAssembler.py first.")
    except SimulationError as error:
        print(error)
    except EOFError:
        print("\nNo more input.")


def main_echoing():
    """Under Mono, HmmmConsole.exe leaves the terminal's echo off for the programs it starts:
    turn it on while the program runs, and give Mono back its settings after."""
    if os.name != "posix" or not sys.stdin.isatty():
        return main()
    import termios
    mono_attributes = termios.tcgetattr(sys.stdin)
    attributes = list(mono_attributes)
    attributes[3] |= termios.ECHO
    termios.tcsetattr(sys.stdin, termios.TCSANOW, attributes)
    try:
        main()
    finally:
        termios.tcsetattr(sys.stdin, termios.TCSANOW, mono_attributes)


if __name__ == "__main__":
    main_echoing()
