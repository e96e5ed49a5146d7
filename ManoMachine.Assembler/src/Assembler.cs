/*
 * Turns assembly text into a symbol table and a memory image in three stages. Each non-blank line
 * is first parsed and checked on its own, either sequentially or with Parallel.ForEach, and a
 * parse error is recorded on the line itself rather than stopping the run. If any line has an
 * error, all of them are reported together. Otherwise pass 1 assigns addresses to labels and pass
 * 2 encodes each instruction and data line into a 16-bit word at its location. The SymbolsTable
 * and MemoryMap properties hold the state both passes share, and errors are returned inside the
 * AssemblerResult rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using ManoMachine.Assembler.Exceptions;
using ManoMachine.Assembler.Mnemonics;
using ManoMachine.Assembler.Mnemonics.Descriptors;
using ManoMachine.Assembler.Parsers;
using ManoMachine.Common;
using ElvaVio.Util;
using System.Threading.Tasks;

namespace ManoMachine.Assembler
{
    public class Assembler
    {
        private SymbolsTable _symbolsTable;
        private MemoryMap _memoryMap;

        public SymbolsTable SymbolsTable
        {
            get { return _symbolsTable; }
            private set { _symbolsTable = value; }
        }

        public MemoryMap MemoryMap
        {
            get { return _memoryMap; }
            private set { _memoryMap = value; }
        }

        public Assembler()
        {
            this.Restart();
        }

        /// <summary>
        /// Replaces both the symbol table and the memory map with fresh instances. Assemble itself
        /// does not do this, so a second Assemble call on the same object starts from the table and
        /// map the previous run filled unless Restart is called in between.
        /// </summary>
        public void Restart()
        {
            this.SymbolsTable = new SymbolsTable();
            this.MemoryMap = new MemoryMap();
        }

        public AssemblerResult Assemble(string assemblyCode, bool parallel)
        {
            // Splits only on '\n', so CRLF text leaves a '\r' at each line end; the parser's Trim
            // removes it from the instruction part.
            return Assemble(assemblyCode.Split(new[] { '\n' }, StringSplitOptions.None), parallel);
        }

        public AssemblerResult Assemble(string[] assemblyCode, bool parallel)
        {
            // Every collection is created up front, so a caller gets empty, non-null lists even
            // when assembly stops early.
            AssemblerResult result = new AssemblerResult
            {
                Errors = new ObservableCollection<Tuple<int, string>>(),
                SymbolsTable = new ObservableCollection<Tuple<string, ushort>>(),
                MemoryMap = new ObservableCollection<Tuple<ushort, short>>(),
            };

            try
            {
                int number = 0;
                List<AssemblyLine> lines = new List<AssemblyLine>(assemblyCode.Length);

                foreach (var line in assemblyCode)
                {
                    number++;

                    // Whitespace-only lines are left out of the list, so neither pass nor the
                    // error report ever sees them.
                    if (String.IsNullOrWhiteSpace(line))
                        continue;

                    var assemblyLine = new AssemblyLine
                    {
                        Code = line,
                        Number = number
                    };

                    lines.Add(assemblyLine);
                }

                // The stopwatch times only the parse stage; the tick count goes to the console in
                // green, and the previous foreground color is then restored.
                var timer = Stopwatch.StartNew();

                // Parsing a line writes only to that line's AssemblyLine, which lets lines be
                // processed in any order; a MaxDegreeOfParallelism of -1 sets no upper limit on
                // concurrency.
                if (parallel)
                {
                    ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = -1 };
                    Parallel.ForEach(lines, options, ParseAndValidate);
                }
                else
                {
                    foreach (var assemblyLine in lines)
                        ParseAndValidate(assemblyLine);
                }

                var elapsedTick = timer.ElapsedTicks;
                var lastColor = Console.ForegroundColor;
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("ElapsedTicks: [{0}]", elapsedTick);
                Console.ForegroundColor = lastColor;

                // ParseAndValidate swallowed the parse errors but left each one on its line's
                // Error, so they are gathered here in line order. One bad line is enough to stop
                // before pass 1, and every bad line is reported, not just the first.
                var exceptions = new List<AssemblerException>();
                foreach (var assemblyLine in lines)
                {
                    if (assemblyLine.Error != null)
                        exceptions.Add(assemblyLine.Error);
                }

                if (exceptions.Count > 0)
                    throw new AggregateAssemblerException(exceptions);

                // Pass 1 must finish before pass 2, because pass 2 looks up symbols that may be
                // defined further down the source.
                DoPass1(lines);
                DoPass2(lines);

                foreach (var item in SymbolsTable)
                {
                    result.SymbolsTable.Add(new Tuple<string, ushort>(item.Key, item.Value));
                }

                foreach (var item in MemoryMap)
                {
                    result.MemoryMap.Add(new Tuple<ushort, short>(item.Key, item.Value));
                }

                // StartAddress is the key of the first entry the MemoryMap enumerates; with an
                // empty map, such as a source holding only ORG and END, it keeps its default
                // value.
                if (result.MemoryMap.Count >= 1)
                {
                    result.StartAddress = result.MemoryMap[0].Item1;
                }
            }
            catch (AggregateAssemblerException aggregate)
            {
                // Each per-line parse error becomes a (line number, message) pair.
                foreach (AssemblerException exception in aggregate.InnerExceptions)
                {
                    result.Errors.Add(new Tuple<int, string>(exception.Line.Number, exception.Message));
                }
            }
            catch (AssemblerException assemblerException)
            {
                // A pass 2 error such as an undefined symbol ends the run with that single error;
                // the result's symbol and memory lists stay empty because they are filled only
                // after both passes succeed.
                result.Errors.Add(new Tuple<int, string>(assemblerException.Line.Number, assemblerException.Message));
            }
            catch (Exception exception)
            {
                result.Errors.Add(new Tuple<int, string>(0, $"Assembler Exception: {exception.Message}"));
            }

            return result;
        }

        /// <summary>
        /// An AssemblerException is dropped here because its constructor already stored it in
        /// assemblyLine.Error, which Assemble reads once every line is parsed; any other exception
        /// type still propagates.
        /// </summary>
        private static void ParseAndValidate(AssemblyLine assemblyLine)
        {
            try
            {
                AssemblyLineParser.Parse(ref assemblyLine);
            }
            catch (AssemblerException)
            {
                // ignored
            }
        }

        /// <summary>
        /// Walks the lines with a location counter that starts at 0 and records each label's
        /// address. Lines without a descriptor, such as comment-only ones, take no space. For
        /// example, ORG 100 followed by three instructions and END places the instructions at
        /// 0x100, 0x101 and 0x102.
        /// </summary>
        private void DoPass1(List<AssemblyLine> lines)
        {
            int loc = 0;
            foreach (var assemblyLine in lines)
            {
                if (assemblyLine.MnemonicDescriptor == null)
                    continue;

                var instruction = assemblyLine.InstructionParts[0];

                // A label takes the current location before loc moves; for example, after ORG
                // 100, "A, DEC 5" gives A = 0x100. ORG and END act the same with or without a
                // label, as they do in pass 2.
                if (!String.IsNullOrWhiteSpace(assemblyLine.Label))
                {
                    SymbolsTable.Insert(assemblyLine.Label, (ushort)loc);
                }

                // ORG's operand is hex, so ORG 100 moves the counter to 0x100 (256).
                if (String.Compare(instruction, "Org", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    var desc = assemblyLine.MnemonicDescriptor as PSIDescriptor;
                    var origin = desc.GetNumber(assemblyLine);

                    loc = origin;
                }
                else if (String.Compare(instruction, "End", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Lines after END are neither labelled nor counted.
                    break;
                }
                else
                {
                    loc++;
                }
            }
        }

        /// <summary>
        /// Repeats pass 1's location walk so each word lands at the address its label was given; if
        /// the two walks fell out of step, symbols would point at the wrong words.
        /// </summary>
        private void DoPass2(List<AssemblyLine> lines)
        {
            int loc = 0;
            foreach (var assemblyLine in lines)
            {
                if (assemblyLine.MnemonicDescriptor == null)
                    continue;

                if (assemblyLine.MnemonicDescriptor is PSIDescriptor)
                {
                    if (String.Compare("Org", assemblyLine.InstructionParts[0], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        var desc = assemblyLine.MnemonicDescriptor as PSIDescriptor;
                        var origin = desc.GetNumber(assemblyLine);

                        loc = origin;

                        continue;
                    }

                    if (String.Compare(assemblyLine.InstructionParts[0], "End", StringComparison.OrdinalIgnoreCase) == 0)
                        break;

                    // DEC and HEX store their value as data. The short cast keeps the low 16 bits,
                    // so HEX FFFF is stored as -1 and DEC -5 as -5.
                    var psiDescriptor = assemblyLine.MnemonicDescriptor as PSIDescriptor;
                    var number = psiDescriptor.GetNumber(assemblyLine);

                    MemoryMap[loc] = (short)number;

                    loc++;
                    continue;
                }

                if (assemblyLine.MnemonicDescriptor is MRIDescriptor)
                {
                    var desc = assemblyLine.MnemonicDescriptor as MRIDescriptor;
                    var instructionCode = desc.OperationCode;
                    var symbol = desc.GetSymbolicAddress(assemblyLine);

                    // An undefined symbol stops the whole run here, because nothing catches the
                    // exception before Assemble.
                    if (!SymbolsTable.Contains(symbol))
                        throw new AssemblerException("PASS 2: Invalid symbolic address", assemblyLine);

                    var address = SymbolsTable.GetAddress(symbol);
                    var indirect = (ushort)(desc.GetIndirectMemory(assemblyLine) ? 1 : 0);

                    // BitHelper.SetBits places each field in its own bit slot, and the three slots
                    // are OR-ed into one instruction word.
                    indirect = (ushort)BitHelper.SetBits(0, indirect, 1, 16, 1);
                    instructionCode = (ushort)BitHelper.SetBits(0, instructionCode, 1, 13, 3);
                    address = (ushort)BitHelper.SetBits(0, address, 1, 1, 12);

                    var instruction = indirect | instructionCode | address;

                    MemoryMap[loc] = (short)instruction;

                    loc++;
                    continue;
                }

                // Any other descriptor is taken as an instruction with no operand, and its fixed
                // operation code is the whole word.
                var descriptor = assemblyLine.MnemonicDescriptor as InstructionDescriptor;
                MemoryMap[loc] = (short)descriptor.OperationCode;

                loc++;
            }
        }
    }
}
