/*
 * Checks SyntaxManager's table of command patterns against one sample line per command, and
 * cross-checks the table against the public static methods of Methods, MethodManager's delegates,
 * and how Instruction parses its text. The constructor calls Load because xUnit builds a new
 * instance per test, so CommandRegex is filled before every test.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using HmmmIDE.Debug;
using HmmmIDE.Intellisense;
using HmmmIDE.Syntax;
using Xunit;

namespace HmmmIDE.Tests
{
    public class SyntaxTests
    {
        public SyntaxTests()
        {
            SyntaxManager.Load();
        }

        [Fact]
        public void EachSampleLineMatchesOnlyItsCommandAndGivesItsOperands()
        {
            string[] samples =
            {
                "0 halt", "1 nop # wait", "2 read r15", "3 write r0", "4 setn r1 -128", "5 addn r1, -1",
                "6 copy r2 r1", "7 add r3, r1, r2", "8 sub r3 r1 r2", "9 neg r4,r3", "10 mul r5 r4 r3",
                "11 div r6 r5 r4", "12 mod r7 r5 r4", "13 jumpn 20", "14 jumpr r14", "15 jeqzn r1 3",
                "16 jnezn r1, 4", "17 jgtzn r1 5", "18 jltzn r1 6", "19 calln r14 21", "20 loadn r1 100",
                "21 storen r1, 101", "22 loadr r1 r2", "23 storer r1 r2 # keep"
            };
            foreach (string sample in samples)
            {
                // Drops the comment and splits on commas and spaces: "5 addn r1, -1" gives 5,
                // addn, r1, -1, with the command name at index 1.
                string[] expected = sample.Split('#')[0].Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var matches = SyntaxManager.CommandRegex.Where(pair => Regex.IsMatch(sample, pair.Value)).ToList();

                // Exactly one match proves the patterns do not overlap.
                Assert.True(matches.Count == 1, sample);
                Assert.Equal(expected[1], matches[0].Key);
                // The matched text, split also on tabs, must equal the tokens, so each pattern
                // covers the whole instruction but not its comment.
                Assert.Equal(expected, Regex.Match(sample, matches[0].Value).Value
                    .Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            Assert.Equal(samples.Length, SyntaxManager.CommandRegex.Count);
        }

        [Theory]
        [InlineData("3 write r16")]
        [InlineData("3 add r1 r2")]
        [InlineData("write r1")]
        [InlineData("# 3 halt")]
        public void LinesThatAreNoInstructionMatchNoCommand(string line)
        {
            // Cases: r16 is past r15, add with only two registers, no leading number, and a
            // commented-out line.
            Assert.DoesNotContain(SyntaxManager.CommandRegex, pair => Regex.IsMatch(line, pair.Value));
        }

        [Fact]
        public void EveryCommandIsAMethodWithADelegate()
        {
            var methods = typeof(Methods).GetMethods(BindingFlags.Public | BindingFlags.Static).Select(m => m.Name);

            // The command names and the method names must be the same set.
            Assert.Equal(methods.OrderBy(name => name), SyntaxManager.CommandRegex.Keys.OrderBy(name => name));
            // Each delegate must wrap the method whose name is its key.
            Assert.All(new MethodManager().MethodDelegates, pair => Assert.Equal(pair.Key, pair.Value.Method.Name));
        }

        [Fact]
        public void InstructionNumberReplacesTheLeadingNumber()
        {
            // Setting InstructionNumber after construction rewrites the leading 17 to 2 and leaves
            // the rest unchanged.
            var instruction = new Instruction("17 jumpn 3 # back", 1) { InstructionNumber = 2 };

            Assert.Equal("2 jumpn 3 # back", instruction.Text);
            Assert.Equal(2, instruction.InstructionNumber);
        }

        [Theory]
        [InlineData("4 jeqzn r2, 9", 9)]
        [InlineData("12 jumpn 3", 3)]
        [InlineData("120 jumpn 105", 105)]
        [InlineData("5 calln r14 10 # call", 10)]
        [InlineData("4 add r1 r2 r3", -1)]
        [InlineData("4 setn r1 9", -1)]
        public void ReferenceLineNumberReadsAJumpsTarget(string text, int target)
        {
            // -1 when the command has no line target; setn's 9 is a value, not a target.
            Assert.Equal(target, new Instruction(text, 1).ReferenceLineNumber);
        }

        [Theory]
        [InlineData("5 add r1, r2, r3", 0)]
        [InlineData("5 add r1 r2 r4", -1)]
        [InlineData("5 sub r1 r2 r3", -1)]
        public void CompareToHoldsTheSameCommandAndRegistersEqual(string other, int expected)
        {
            // 0 when the command and registers agree, regardless of line number (1 against 4) or
            // commas; -1 otherwise.
            Assert.Equal(expected, new Instruction("1 add r1 r2 r3", 1).CompareTo(new Instruction(other, 4)));
        }
    }
}
