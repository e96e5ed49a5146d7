/*
 * Maps mnemonic names to the descriptor objects that validate and encode each instruction. A
 * static constructor fills one shared dictionary once, before first use, with memory-reference,
 * register, I/O and pseudo-instruction descriptors. Names are upper-cased both when stored and
 * when looked up. The line parser calls GetDescriptor with the first word of an instruction, and a
 * null result makes it report an invalid mnemonic. Every line that uses a mnemonic gets the same
 * descriptor instance, including during parallel parsing.
 */
using System;
using System.Collections.Generic;
using ManoMachine.Assembler.Exceptions;
using ManoMachine.Assembler.Mnemonics.Descriptors;
using ManoMachine.Assembler.Parsers;

namespace ManoMachine.Assembler.Mnemonics
{
    internal static class MnemonicsDictionary
    {
        /// <summary>
        /// Keys are upper-case names, so looking up a mnemonic ignores case.
        /// </summary>
        private static readonly Dictionary<string, MnemonicDescriptor> Mnemonics = new Dictionary<string, MnemonicDescriptor>();

        static MnemonicsDictionary()
        {
            // Memory-reference entries hold a 3-bit opcode; pass 2 shifts it into bits 13-15.
            AddDescriptor(new MRIDescriptor("AND", 0x0)); // AND
            AddDescriptor(new MRIDescriptor("ADD", 0x1)); // ADD
            AddDescriptor(new MRIDescriptor("LDA", 0x2)); // LDA
            AddDescriptor(new MRIDescriptor("STA", 0x3)); // STA
            AddDescriptor(new MRIDescriptor("BUN", 0x4)); // BUN
            AddDescriptor(new MRIDescriptor("BSA", 0x5)); // BSA
            AddDescriptor(new MRIDescriptor("ISZ", 0x6)); // ISZ
            // Register and I/O entries hold the complete 16-bit word, written unchanged.
            AddDescriptor(new RRIDescriptor("CLA", 0x7800));
            AddDescriptor(new RRIDescriptor("CLE", 0x7400));
            AddDescriptor(new RRIDescriptor("CMA", 0x7200));
            AddDescriptor(new RRIDescriptor("CME", 0x7100));
            AddDescriptor(new RRIDescriptor("CIR", 0x7080));
            AddDescriptor(new RRIDescriptor("CIL", 0x7040));
            AddDescriptor(new RRIDescriptor("INC", 0x7020));
            AddDescriptor(new RRIDescriptor("SPA", 0x7010));
            AddDescriptor(new RRIDescriptor("SNA", 0x7008));
            AddDescriptor(new RRIDescriptor("SZA", 0x7004));
            AddDescriptor(new RRIDescriptor("SZE", 0x7002));
            AddDescriptor(new RRIDescriptor("HLT", 0x7001));
            // I/O words carry 0xF in their top four bits, while register words carry 0x7; CLA's
            // 0x7800, for example, adds only bit 11 to 0x7000.
            AddDescriptor(new IOIDescriptor("INP", 0xF800));
            AddDescriptor(new IOIDescriptor("OUT", 0xF400));
            AddDescriptor(new IOIDescriptor("SKI", 0xF200));
            AddDescriptor(new IOIDescriptor("SKO", 0xF100));
            AddDescriptor(new IOIDescriptor("ION", 0xF080));
            AddDescriptor(new IOIDescriptor("IOF", 0xF040));
            // END is the only pseudo-instruction built with false, and its validation accepts no
            // operand.
            AddDescriptor(new PSIDescriptor("ORG", true));
            AddDescriptor(new PSIDescriptor("END", false));
            AddDescriptor(new PSIDescriptor("DEC", true));
            AddDescriptor(new PSIDescriptor("HEX", true));
        }

        private static void AddDescriptor(MnemonicDescriptor descriptor)
        {
            var mnemonicCode = descriptor.Name.ToUpper();
            // Add throws on a duplicate name, so a duplicate entry would fail the static
            // constructor.
            Mnemonics.Add(mnemonicCode, descriptor);
        }

        public static MnemonicDescriptor GetDescriptor(string mnemonicCode)
        {
            // The parser always passes a non-empty first part, because its split drops empty
            // entries from non-blank text.
            var upperMnemonicCode = mnemonicCode.ToUpper();

            // An unknown name such as "LDX" returns null rather than throwing.
            if (!Mnemonics.ContainsKey(upperMnemonicCode))
                return null;

            return Mnemonics[upperMnemonicCode];
        }
    }
}
