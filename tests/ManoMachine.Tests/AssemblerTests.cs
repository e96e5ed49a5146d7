/*
 * Checks several things on small sources: the symbol table, words and start address of a valid
 * program; one error per bad line, keyed by its 1-based line number; equal results from the
 * parallel and serial forms; and symbols that live on across Assemble calls until Restart.
 */
using System;
using Xunit;

namespace ManoMachine.Tests
{
    public class AssemblerTests
    {
        private const string Program = @"/ forward references, both kinds of address, all pseudo-instructions
        ORG 20
        LDA A       / direct
        ADD B I     / indirect

        CMA
        OUT
D,      ORG 10      / a label on ORG does not move the words after it
A,      DEC -2
B,      HEX 1F
C,      DEC 5
        END
        HEX 7";

        private const string BadProgram = @"1AB,    LDA X
        FOO X

        DEC 40000
A, B,   LDA X
        ORG 1000
X,      HEX 1";

        private static Tuple<ushort, short> Word(int address, int word)
        {
            return Tuple.Create((ushort)address, unchecked((short)word));
        }

        [Fact]
        public void AssemblesSymbolsWordsAndStartAddress()
        {
            var result = new Assembler.Assembler().Assemble(Program, false);

            Assert.Empty(result.Errors);
            // D comes first because it is the first label seen, and it takes 0x24, the address
            // counter before ORG 10 applies.
            Assert.Equal(new[] { Tuple.Create("D", (ushort)0x24), Tuple.Create("A", (ushort)0x10), Tuple.Create("B", (ushort)0x11), Tuple.Create("C", (ushort)0x12) },
                result.SymbolsTable);
            Assert.Equal(new[] { Word(0x20, 0x2010), Word(0x21, 0x9011), Word(0x22, 0x7200), Word(0x23, 0xF400),
                    Word(0x10, 0xFFFE), Word(0x11, 0x001F), Word(0x12, 5) },
                result.MemoryMap);
            Assert.Equal(0x20, result.StartAddress);
        }

        [Fact]
        public void ReportsEachBadLineWithItsNumber()
        {
            var result = new Assembler.Assembler().Assemble(BadProgram, false);

            Assert.Equal(new[]
                {
                    Tuple.Create(1, "invalid label"), Tuple.Create(2, "invalid mnemonic"),
                    Tuple.Create(4, "the number is out of range"), Tuple.Create(5, "more than comma is detected"),
                    Tuple.Create(6, "invalid origin"),
                },
                result.Errors);

            // An undefined symbol is reported by the second pass, with lines counted from 1 across
            // \n.
            var undefined = new Assembler.Assembler().Assemble("CLA\nLDA Y", false);
            Assert.Equal(new[] { Tuple.Create(2, "PASS 2: Invalid symbolic address") }, undefined.Errors);
        }

        [Fact]
        public void ParallelGivesTheSameResult()
        {
            foreach (var source in new[] { Program, BadProgram })
            {
                var serial = new Assembler.Assembler().Assemble(source, false);
                var parallel = new Assembler.Assembler().Assemble(source, true);

                Assert.Equal(serial.Errors, parallel.Errors);
                Assert.Equal(serial.MemoryMap, parallel.MemoryMap);
            }
        }

        [Fact]
        public void RestartForgetsEarlierSymbols()
        {
            var assembler = new Assembler.Assembler();
            assembler.Assemble("ORG 10\nA, DEC 1", false);

            // The table from the first call is still there, so A resolves to 0x10, and with no ORG
            // the word lands at address 0.
            var second = assembler.Assemble("LDA A", false);
            Assert.Empty(second.Errors);
            Assert.Contains(Word(0, 0x2010), second.MemoryMap);

            // Redefining A moves it to 0x20, the place of DEC 2, so LDA A at 0x21 becomes 0x2020.
            var third = assembler.Assemble("ORG 20\nA, DEC 2\nLDA A", false);
            Assert.Empty(third.Errors);
            Assert.Contains(Word(0x21, 0x2020), third.MemoryMap);

            assembler.Restart();
            Assert.Equal(new[] { Tuple.Create(1, "PASS 2: Invalid symbolic address") }, assembler.Assemble("LDA A", false).Errors);
        }
    }
}
