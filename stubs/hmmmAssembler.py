#!/usr/bin/env python3
"""Stand-in for the HMMM Python assembler, which cannot be had on this machine.

HmmmConsole.exe starts it and writes the name of a .hmmm file on its standard input. It checks
every line of that file (blank lines and # comments aside) and prints each error with its line;
if there is none, it writes the program to out.b in the working directory, where
hmmmSimulator.py reads it, and prints "Assembly successful".
"""
import re
import sys

# The instructions of HmmmIDE.Debug.Methods and their operands: r a register r0 to r15,
# s a number from -128 to 127, a an address (a line or a memory word) from 0 to 255.
OPERANDS = {
    "halt": "", "nop": "", "read": "r", "write": "r", "setn": "rs", "addn": "rs", "copy": "rr",
    "add": "rrr", "sub": "rrr", "neg": "rr", "mul": "rrr", "div": "rrr", "mod": "rrr",
    "jumpn": "a", "jumpr": "r", "jeqzn": "ra", "jnezn": "ra", "jgtzn": "ra", "jltzn": "ra",
    "calln": "ra", "loadn": "ra", "storen": "ra", "loadr": "rr", "storer": "rr",
}
RANGES = {"s": (-128, 127), "a": (0, 255)}


def check(fields, line_number):
    """Returns what is wrong with the fields of one instruction line, or None."""
    if not re.fullmatch(r"\d+", fields[0]) or int(fields[0]) != line_number:
        return "the line number should be %d" % line_number
    if len(fields) < 2 or fields[1] not in OPERANDS:
        return "unknown instruction"
    kinds = OPERANDS[fields[1]]
    if len(fields) - 2 != len(kinds):
        return "%s takes %d operand(s)" % (fields[1], len(kinds))
    for kind, operand in zip(kinds, fields[2:]):
        if kind == "r":
            if not re.fullmatch(r"r(1[0-5]|[0-9])", operand):
                return "%s is no register from r0 to r15" % operand
        elif not re.fullmatch(r"-?\d+", operand) or not RANGES[kind][0] <= int(operand) <= RANGES[kind][1]:
            return "%s is no number from %d to %d" % ((operand,) + RANGES[kind])
    return None


def main():
    name = sys.stdin.readline().strip()
    try:
        with open(name) as source:
            lines = source.readlines()
    except OSError as error:
        print("Cannot read %s: %s" % (name, error.strerror))
        return
    program = []
    errors = 0
    for number, line in enumerate(lines, 1):
        fields = re.split(r"[\s,]+", line.split("#")[0].strip())
        if fields == [""]:
            continue
        error = check(fields, len(program))
        if error:
            errors += 1
            print("Error in line %d: %s\n    %s" % (number, error, line.rstrip()))
        program.append(" ".join(fields[1:]))
    if errors:
        print("Assembly failed: %d error(s)" % errors)
        return
    with open("out.b", "w") as out:
        out.write("\n".join(program) + "\n")
    print("Assembly successful")


if __name__ == "__main__":
    main()
