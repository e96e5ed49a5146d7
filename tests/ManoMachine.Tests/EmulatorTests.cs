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

            var cpu = Cpu.Current;
            foreach (var register in cpu.ComputerRegisters.Keys.ToList())
                cpu.ComputerRegisters[register] = 0;
            foreach (var flag in cpu.ComputerFlags.Keys.ToList())
                cpu.ComputerFlags[flag] = false;

            var emulator = new Emulator.Emulator.Emulator();
            emulator.Run(_program.StartAddress, _program.MemoryMap);
            return emulator;
        }

        private short Word(string symbol)
        {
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
        ADD Y       / 3 + 4
        AND M
        STA R
        CLA
LOP,    ADD Y       / three times
        ISZ CNT
        BUN LOP
        INC
        CMA
        STA S
        HLT
X,      DEC 3
Y,      DEC 4
M,      HEX FF
R,      DEC 0
CNT,    DEC -3
S,      DEC 0");
            emulator.RunToEnd();

            Assert.True(emulator.IsHalted);
            Assert.Equal(-14, Register(Registers.AC));
            Assert.Equal(7, Word("R"));
            Assert.Equal(0, Word("CNT"));
            Assert.Equal(-14, Word("S"));
        }

        [Fact]
        public void NextStepRunsOneInstructionAndRecordsItsSteps()
        {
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
    }
}
