/*
 * Runs assembled programs on the emulator and checks registers, flags and memory afterwards. Load
 * assembles a source, clears every register and flag of the shared CPU, and hands the words to a
 * new emulator. Tests then drive it with NextStep, RunToEnd or RunToHalt. They read results
 * through Register, and through Word, which looks a symbol up in the last loaded program.
 */
using System;
using System.Linq;
using ManoMachine.Assembler;
using ManoMachine.Emulator;
using ManoMachine.Emulator.CPU;
using Xunit;

namespace ManoMachine.Tests
{
    /// <summary>
    /// Cpu.Current and Memory.Current are shared, so these tests stay in one class, which xunit
    /// runs one test at a time.
    /// </summary>
    public class EmulatorTests
    {
        private AssemblerResult _program;

        private Emulator.Emulator.Emulator Load(string source)
        {
            _program = new Assembler.Assembler().Assemble(source, false);
            Assert.Empty(_program.Errors);

            // Cpu.Current outlives each test, so without this reset an E or FGI left by an earlier
            // test would change the outcome. Keys are copied first so the loop writes to a
            // dictionary it is not enumerating.
            var cpu = Cpu.Current;
            foreach (var register in cpu.ComputerRegisters.Keys.ToList())
                cpu.ComputerRegisters[register] = 0;
            foreach (var flag in cpu.ComputerFlags.Keys.ToList())
                cpu.ComputerFlags[flag] = false;

            var emulator = new Emulator.Emulator.Emulator();
            // Run executes nothing by itself: in the tests the first NextStep runs the first
            // instruction.
            emulator.Run(_program.StartAddress, _program.MemoryMap);
            return emulator;
        }

        /// <summary>
        /// Steps until HLT, with a bound so that a wrong jump fails the test instead of looping.
        /// </summary>
        private static void RunToHalt(Emulator.Emulator.Emulator emulator)
        {
            // NextStep returns false for each instruction it runs, HLT included, and true on the
            // next call, so the loop ends one call after HLT.
            for (int i = 0; i < 100 && !emulator.NextStep(); i++)
            {
            }
            Assert.True(emulator.IsHalted);
        }

        private short Word(string symbol)
        {
            // Single throws if the symbol is absent or listed twice; the direct mode reads the
            // word at that address itself.
            var address = _program.SymbolsTable.Single(s => s.Item1 == symbol).Item2;
            return Memory.Current.Read(address, AddressModes.Direct);
        }

        private static short Register(Registers register)
        {
            return Cpu.Current.ComputerRegisters[register];
        }

        [Fact]
        public void RunsToHalt()
        {
            var emulator = Load(@"
        ORG 100
        LDA X
        ADD Y       / 3 - 4
        AND M
        STA R
        CLA
LOP,    ADD Y       / three times; from the second on FFFC carries into E
        ISZ CNT
        BUN LOP
        INC
        CMA
        STA S
        HLT
X,      DEC 3
Y,      DEC -4
M,      HEX FF
R,      DEC 0
CNT,    DEC -3
S,      DEC 0");
            emulator.RunToEnd();

            Assert.True(emulator.IsHalted);
            // AC goes 3, FFFF, 00FF (stored to R), then 0. The three ADD Y give FFFC, FFF8 (the
            // carry sets E) and FFF4, while CNT counts -2, -1, 0 and the third ISZ skips BUN. INC
            // gives FFF5, and CMA gives 10.
            Assert.Equal(10, Register(Registers.AC));
            Assert.True(Cpu.Current.ComputerFlags[Flags.E]);
            Assert.Equal(0xFF, Word("R"));
            Assert.Equal(0, Word("CNT"));
            Assert.Equal(10, Word("S"));
        }

        [Fact]
        public void NextStepRunsOneInstructionAndRecordsItsSteps()
        {
            // ORG 20 puts LDA at 0x20, so PC is 0x21 after it; the fourth NextStep records no
            // entry, leaving three.
            var emulator = Load("ORG 20\nLDA X\nCLA\nHLT\nX, DEC 9");

            Assert.False(emulator.NextStep());
            Assert.Equal(9, Register(Registers.AC));
            Assert.Equal(0x21, Register(Registers.PC));
            Assert.False(emulator.NextStep());
            Assert.False(emulator.NextStep());
            Assert.True(emulator.NextStep());

            Assert.Equal(3, emulator.InstructionHistory.Count);
            Assert.Equal(new[] { "T0", "T1", "T2", "T4", "T5" }, emulator.InstructionHistory[0].TsHistory.Select(c => c.TName));
            Assert.Equal(new[] { "T0", "T1", "T2", "T4" }, emulator.InstructionHistory[2].TsHistory.Select(c => c.TName));
            Assert.Equal("7001", emulator.InstructionHistory[2].InstructionMachineCode);
            Assert.Equal(0, emulator.InstructionHistory[1].LastCpu.ComputerRegisters[Registers.AC]);
        }

        [Fact]
        public void IndirectAddressingAndSubroutineReturn()
        {
            var emulator = Load(@"
        ORG 100
        LDA PTR I
        BSA SUB
        STA PTR I   / VAL doubled
        HLT
PTR,    HEX 108
SUB,    HEX 0
        ADD VAL
        BUN SUB I
VAL,    DEC 7");
            RunToHalt(emulator);

            Assert.Equal(0x104, Register(Registers.PC));
            Assert.Equal(14, Register(Registers.AC));
            Assert.Equal(14, Word("VAL"));
            Assert.Equal(0x102, Word("SUB"));
        }

        [Fact]
        public void InputAndOutputMoveTheLowByte()
        {
            var emulator = Load("LDA W\nINP\nOUT\nHLT\nW, HEX 1200");
            // These are set after Load, which clears them; INP fills only the low byte of AC,
            // giving 0x1241.
            Cpu.Current.ComputerRegisters[Registers.INPR] = 0x41;
            Cpu.Current.ComputerFlags[Flags.FGI] = true;
            RunToHalt(emulator);

            Assert.Equal(0x1241, Register(Registers.AC));
            Assert.Equal(0x41, Register(Registers.OUTR));
            Assert.False(Cpu.Current.ComputerFlags[Flags.FGI]);
        }

        [Fact]
        public void CirculatesPassThroughE()
        {
            var emulator = Load("CLE\nLDA ONE\nCIR\nCIR\nCIR\nCIL\nCIL\nCIL\nHLT\nONE, DEC 1");
            emulator.NextStep();
            emulator.NextStep();

            // The third CIR shifts a negative AC, whose copied sign bit has to give way to E.
            foreach (var expected in new[] { Tuple.Create(0, true), Tuple.Create(-0x8000, false), Tuple.Create(0x4000, false),
                Tuple.Create(-0x8000, false), Tuple.Create(0, true), Tuple.Create(1, false) })
            {
                emulator.NextStep();
                Assert.Equal(expected.Item1, Register(Registers.AC));
                Assert.Equal(expected.Item2, Cpu.Current.ComputerFlags[Flags.E]);
            }
        }

        [Fact]
        public void SkipInstructionsSkipOnlyWhenTheirConditionHolds()
        {
            var emulator = Load(@"
        ORG 100
        LDA NEG
        SPA         / no skip
        ISZ CNT
        SNA
        HLT
        CLA
        SPA         / zero counts as plus
        HLT
        SZA
        HLT
        CLE
        SZE
        HLT
        SKI         / FGI clear: no skip
        ISZ CNT
        HLT
NEG,    DEC -5
CNT,    DEC 0");
            // CNT goes to 1 at the first ISZ and to 2 at the last. Each skip that should happen
            // jumps a HLT, so a wrong decision halts early at a PC other than 0x110. SKI sees FGI
            // as Load cleared it.
            RunToHalt(emulator);

            Assert.Equal(0x110, Register(Registers.PC));
            Assert.Equal(2, Word("CNT"));
        }
    }
}
