/*
 * Checks and reads the operands of the ORG, END, DEC and HEX directives. IsValidInstruction checks
 * each operand's count, format and range during parsing. GetNumber later parses the same operand
 * again for both passes, so it depends on validation having passed.
 */
using System;
using ManoMachine.Assembler.Parsers;
using ManoMachine.Assembler.Exceptions;

namespace ManoMachine.Assembler.Mnemonics.Descriptors
{
    internal class PSIDescriptor
        : MnemonicDescriptor
    {
        private bool AllowNumbers { get; set; }

        public PSIDescriptor(string name, bool allowNumbers)
            : base(name)
        {
            AllowNumbers = allowNumbers;
        }

        public override bool IsValidInstruction(AssemblyLine assemblyLine)
        {
            // END takes no operand; any other name handled here needs exactly one.
            if (String.Compare(this.Name, "END", StringComparison.OrdinalIgnoreCase) == 0)
                return assemblyLine.InstructionParts.Length == 1;

            if (assemblyLine.InstructionParts.Length != 2)
                return false;

            try
            {
                string number = assemblyLine.InstructionParts[1];

                switch (assemblyLine.InstructionParts[0].ToUpper())
                {
                    case "ORG":
                        // Int32 hex parsing reads eight-digit values as two's complement, so
                        // FFFFFFFF gives -1, which is why negative origins are still checked.
                        var origin = Int32.Parse(number, System.Globalization.NumberStyles.HexNumber);
                        
                        // Origins run from 0 to 0xFFF, the last 12-bit address.
                        if (origin > 0xFFF || origin < 0)
                            throw new AssemblerException("invalid origin", assemblyLine);
                        return true;
                    case "DEC":
                        // DEC must fit a signed 16-bit word, from -32768 to 32767.
                        var dec = Int32.Parse(number, System.Globalization.NumberStyles.Integer);
                        
                        if (dec > Int16.MaxValue || dec < Int16.MinValue)
                            throw new AssemblerException("the number is out of range", assemblyLine);
                        return true;
                    case "HEX":
                        // HEX accepts 0 to FFFF; a negative result from an eight-digit operand is
                        // rejected by the UInt16.MinValue bound, which is 0.
                        var hex = Int32.Parse(number, System.Globalization.NumberStyles.HexNumber);

                        if (hex > UInt16.MaxValue || hex < UInt16.MinValue)
                            throw new AssemblerException("the number is out of range", assemblyLine);
                        return true;
                    default:
                        break;
                }
            }
            catch (AssemblerException)
            {
                // Range errors keep their own message; only parse failures such as bad digits or
                // Int32 overflow become "invalid number".
                throw;
            }
            catch (Exception)
            {
                throw new AssemblerException("invalid number", assemblyLine);
            }

            // A two-token line whose mnemonic matches none of the three cases is accepted without
            // checking its operand.
            return true;
        }

        public int GetNumber(AssemblyLine assemblyLine)
        {
            var number = assemblyLine.InstructionParts[1];

            switch (assemblyLine.InstructionParts[0].ToUpper())
            {
                case "ORG":
                    return Int32.Parse(number, System.Globalization.NumberStyles.HexNumber);
                case "DEC":
                    return Int32.Parse(number, System.Globalization.NumberStyles.Integer);
                case "HEX":
                    return Int32.Parse(number, System.Globalization.NumberStyles.HexNumber);
                default:
                    break;
            }

            throw new ApplicationException("PSIDescriptor::GetNumber()");
        }
    }
}
