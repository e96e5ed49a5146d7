using System;
using ManoMachine.Assembler.Parsers;
using System.Text.RegularExpressions;
using ManoMachine.Assembler.Exceptions;

namespace ManoMachine.Assembler.Mnemonics.Descriptors
{
    internal class MRIDescriptor
        : InstructionDescriptor
    {
        public MRIDescriptor(string name, ushort hexCode)
            : base(name, hexCode)
        {
        }

        public override bool IsValidInstruction(AssemblyLine assemblyLine)
        {
            // A wrong token count returns false, which the parser reports as an invalid
            // instruction; bad operands instead throw their own message.
            if (assemblyLine.InstructionParts.Length != 2 && assemblyLine.InstructionParts.Length != 3)
                return false;
            var symbolicAddress = assemblyLine.InstructionParts[1];

            // SymbolicAddress = [a-zA-Z][a-zA-Z0-9]?[a-zA-Z0-9]?
            var symbolicAddressMatches = Regex.Matches(symbolicAddress, "[a-zA-Z][a-zA-Z0-9]?[a-zA-Z0-9]?");
            // The whole operand must be one match starting at 0: A12 passes, 1AB fails because its
            // match starts at 1, and ABCD fails because it yields two matches.
            if (symbolicAddressMatches.Count != 1 || symbolicAddressMatches[0].Index != 0 || symbolicAddressMatches[0].Length != symbolicAddress.Length)
                throw new AssemblerException("invalid symbolic address", assemblyLine);

            if (assemblyLine.InstructionParts.Length == 3)
            {
                if (String.Compare(assemblyLine.InstructionParts[2], "I", StringComparison.OrdinalIgnoreCase) != 0)
                    throw new AssemblerException("invalid directive 'I' letter is expected here", assemblyLine);
            }

            return true;
        }

        public string GetSymbolicAddress(AssemblyLine assemblyLine)
        {
            return assemblyLine.InstructionParts[1];
        }

        public bool GetIndirectMemory(AssemblyLine assemblyLine)
        {
            return assemblyLine.InstructionParts.Length == 3;
        }
    }
}
