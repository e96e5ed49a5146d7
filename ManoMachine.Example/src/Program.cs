/*
 * Assembles the source text of the file named by the first argument. If any line failed, it prints
 * each error as "line N: message" and exits with 1. Otherwise it prints the symbol table and
 * memory map in hex, runs the words on the emulator from the start address until it halts, prints
 * the final registers and flags, and exits with 0.
 */
using System;
using System.IO;
using ManoMachine.Assembler;

namespace ManoMachine.Example
{
    /// <summary>
    /// Assembles the .asm file named on the command line, then runs it until HLT.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var assembler = new Assembler.Assembler();
            AssemblerResult result = assembler.Assemble(File.ReadAllText(args[0]), false);

            if (result.Errors.Count > 0)
            {
                foreach (var error in result.Errors)
                    Console.WriteLine("line {0}: {1}", error.Item1, error.Item2);
                return 1;
            }

            Console.WriteLine("Symbols:");
            foreach (var symbol in result.SymbolsTable)
                Console.WriteLine("{0,-3} {1:X03}", symbol.Item1, symbol.Item2);

            Console.WriteLine("Memory map:");
            foreach (var word in result.MemoryMap)
                Console.WriteLine("{0:X03} {1:X04}", word.Item1, word.Item2);

            var emulator = new Emulator.Emulator.Emulator();
            emulator.Run(result.StartAddress, result.MemoryMap);
            emulator.RunToEnd();

            Console.WriteLine("Registers:");
            foreach (var register in emulator.Cpu.ComputerRegisters)
                Console.WriteLine("{0,-4} {1:X04}", register.Key, register.Value);

            Console.WriteLine("Flags:");
            foreach (var flag in emulator.Cpu.ComputerFlags)
                Console.WriteLine("{0,-4} {1}", flag.Key, flag.Value);

            return 0;
        }
    }
}
