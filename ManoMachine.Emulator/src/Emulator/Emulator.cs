/*
 * Emulates a basic computer's fetch, decode and execute cycle over the shared Cpu.Current and
 * Memory.Current objects. Run loads a memory map and sets PC. Each NextStep call then runs phases
 * T0 to T3 in order, saving a tagged CPU snapshot into the current InstructionCycle, which is
 * appended to InstructionHistory when the step ends. T1 keeps the fetched word as lowercase hex
 * text. T3 uses that text to choose either a register instruction from InstructionsBusket or a
 * memory-reference routine keyed by its first digit. The S flag gates stepping and marks the
 * machine as halted.
 */
namespace ManoMachine.Emulator.Emulator
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using ManoMachine.Emulator.CPU;

    using ElvaVio.Util;

    public class Emulator : INotifyPropertyChanged
    {
        private string _currentInstructionString;

        /// <summary>
        /// Reads Cpu.Current on every access instead of holding a CPU of its own.
        /// </summary>
        public Cpu Cpu
        {
            get
            {
                return Cpu.Current;
            }
        }

        public InstructionCycle CurrentInstructionCycle { get; private set; }

        /// <summary>
        /// Receives one InstructionCycle for each NextStep call that gets past the halt check.
        /// </summary>
        public ObservableCollection<InstructionCycle> InstructionHistory { get; set; }

        public string CurrentInstructionString
        {
            get
            {
                return _currentInstructionString;
            }
            set
            {
                _currentInstructionString = value;
                OnPropertyChanged("CurrentInstructionString");
            }
        }

        public Memory Memory
        {
            get
            {
                return Memory.Current;
            }
        }

        protected Dictionary<short, string> SymbolTable { get; set; }

        public Emulator()
        {
            // Sets S so that NextStep proceeds; IsHalted treats a cleared S as halted.
            Cpu.ComputerFlags[Flags.S] = true;
            this.InstructionHistory = new ObservableCollection<InstructionCycle>();
        }

        /// <summary>
        /// When S is clear it returns true and does nothing; otherwise it runs one whole
        /// instruction and returns false.
        /// </summary>
        public bool NextStep()
        {
            if (!Cpu.ComputerFlags[Flags.S])
            {
                return true;
            }

            this.CurrentInstructionCycle = new InstructionCycle();

            // The finally block records the cycle even when a phase throws, so the history keeps
            // whatever snapshots were taken.
            try
            {
                DoT0();
                DoT1();
                DoT2();
                DoT3();
                return false;
            }
            finally
            {
                InstructionHistory.Add(CurrentInstructionCycle);
            }
        }

        /// <summary>
        /// Writes memoryMap, points PC at startAddress and returns the memory item at an index
        /// derived from startAddress.
        /// </summary>
        public MemoryItem Run(ushort startAddress, IEnumerable<Tuple<ushort, short>> memoryMap)
        {
            AssignMemoryMap(memoryMap);
            Cpu.ComputerRegisters[Registers.PC] = (short)startAddress;
            // Parsing the hex text back gives the same number as startAddress up to 0x7FFF, and
            // larger addresses come back negative. For a start of 0x10, pc is 16, becomes 21 after
            // the shift, and ElementAt(21) is returned; starts from 0 to 5 are used unshifted.
            var pc = Convert.ToInt16(startAddress.ToString("X"), 16);
            if (pc > 5)
            {
                pc += 5;
            }
            return Memory.ElementAt(pc);
        }

        /// <summary>
        /// Keeps stepping and stops only once an executed instruction clears S.
        /// </summary>
        public void RunToEnd()
        {
            while (!IsHalted)
            {
                NextStep();
            }
        }

        public bool IsHalted
        {
            get
            {
                return !Cpu.ComputerFlags[Flags.S];
            }
        }

        /// <summary>
        /// Each pair is echoed as two four-digit hex numbers, Item1 then Item2, and then passed to
        /// Memory.Write with Item2 as the first argument.
        /// </summary>
        private void AssignMemoryMap(IEnumerable<Tuple<ushort, short>> memoryMap)
        {
            foreach (var pair in memoryMap)
            {
                Console.WriteLine("{0:X04}  :   {1:X04}", pair.Item1, pair.Item2);
                Memory.Write(pair.Item2, pair.Item1, AddressModes.Direct);
            }
        }

        private void DoT0()
        {
            // T0 copies PC into AR, the address of the word to fetch.
            Cpu.ComputerRegisters[Registers.AR] = Cpu.ComputerRegisters[Registers.PC];
            this.SaveCurrentT("T0");
        }

        private void DoT1()
        {
            // T1 loads the word at AR into IR and moves PC past it.
            short data = Memory.Read((ushort)Cpu.ComputerRegisters[Registers.AR], AddressModes.Direct);
            Cpu.ComputerRegisters[Registers.IR] = data;
            var hexData = Convert.ToString(data, 16);
            // Only one leading zero is added, so 0x123 becomes "0123" while 0x7 becomes "07";
            // negative words already give four digits, such as "ffff". T3 uses this lowercase text
            // both as a dictionary key and for its first-digit switch.
            CurrentInstructionString = (hexData.Length < 4 ? hexData.Insert(0, "0") : hexData).ToLower();
            CurrentInstructionCycle.InstructionMachineCode = this.CurrentInstructionString;
            Cpu.ComputerRegisters[Registers.PC] += 1;

            this.SaveCurrentT("T1");
        }

        private void DoT2()
        {
            short instruction = Cpu.ComputerRegisters[Registers.IR];

            // I
            SetFlag(instruction.GetBits(16), Flags.I);

            // AR takes bits 1 to 12 of IR, the operand address.
            Cpu.ComputerRegisters[Registers.AR] = instruction.GetBits(1, 12);

            this.SaveCurrentT("T2");
        }

        private void DoT3()
        {
            // A register instruction matches on the whole string and returns before indirect
            // addressing or the opcode switch.
            if (InstructionsBusket.RegisterInstruction.ContainsKey(CurrentInstructionString))
            {
                InstructionsBusket.RegisterInstruction[CurrentInstructionString](this);
                return;
            }

            if (Cpu.ComputerFlags[Flags.I])
            {
                // Indirect addressing replaces AR with the word it points at. The extra T3
                // snapshot is taken only in this case.
                Cpu.ComputerRegisters[Registers.AR] = Memory.Read((ushort)Cpu.ComputerRegisters[Registers.AR], AddressModes.Direct);

                this.SaveCurrentT("T3");
            }

            var operationDigit = CurrentInstructionString[0];

            switch (operationDigit)
            {
                case '0':
                case '8':
                    InstructionsBusket.AND(this);
                    break;
                case '1':
                case '9':
                    InstructionsBusket.ADD(this);
                    break;
                case '2':
                case 'a':
                    InstructionsBusket.LDA(this);
                    break;
                case '3':
                case 'b':
                    InstructionsBusket.STA(this);
                    break;
                case '4':
                case 'c':
                    InstructionsBusket.BUN(this);
                    break;
                case '5':
                case 'd':
                    InstructionsBusket.BSA(this);
                    break;
                case '6':
                case 'e':
                    InstructionsBusket.ISZ(this);
                    break;
            }
        }

        /// <summary>
        /// Adds a Clone of the CPU tagged with the phase name. T0 to T2 each save one snapshot, and
        /// T3 saves one only when addressing is indirect.
        /// </summary>
        internal void SaveCurrentT(string tName)
        {
            var clone = (Cpu)Cpu.Clone();
            clone.TName = tName;
            this.CurrentInstructionCycle.TsHistory.Add(clone);
        }

        private void SetFlag(short value, Flags flags)
        {
            switch (flags)
            {
                case Flags.E:
                    Cpu.ComputerFlags[Flags.E] = value != 0;
                    break;
                case Flags.I:
                    Cpu.ComputerFlags[Flags.I] = value != 0;
                    break;
                case Flags.S:
                    Cpu.ComputerFlags[Flags.S] = value != 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("flags");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps a handler that is removed between the null
            // check and the call from causing a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
