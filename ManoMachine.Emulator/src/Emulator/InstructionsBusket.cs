/*
 * Implements the emulated machine's instructions as static handlers that change an Emulator's Cpu
 * registers and flags and its Memory. The static constructor builds a lookup from four-digit hex
 * codes to the register-reference and input-output handlers. The memory-reference handlers AND,
 * ADD, LDA, STA, BUN, BSA and ISZ are not in that table; they take their operand address from AR.
 * Every handler calls SaveCurrentT with a timing label, T4 through T6, after each step, so a
 * multi-step instruction marks each intermediate register state in order.
 */
namespace ManoMachine.Emulator.Emulator
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    using ElvaVio.Util;

    #endregion Using Directives

    public static class InstructionsBusket
    {
        #region Constructors and Destructors

        static InstructionsBusket()
        {
            // Keys are compared as exact strings, so a lookup must use the same lowercase hex
            // digits, for example "f800" and not "F800". A duplicate key would make Add throw
            // during type initialization.
            RegisterInstruction = new Dictionary<string, Action<Emulator>>();
            RegisterInstruction.Add("7800", CLA);
            RegisterInstruction.Add("7400", CLE);
            RegisterInstruction.Add("7200", CMA);
            RegisterInstruction.Add("7100", CME);
            RegisterInstruction.Add("7080", CIR);
            RegisterInstruction.Add("7040", CIL);
            RegisterInstruction.Add("7020", INC);
            RegisterInstruction.Add("7010", SPA);
            RegisterInstruction.Add("7008", SNA);
            RegisterInstruction.Add("7004", SZA);
            RegisterInstruction.Add("7002", SZE);
            RegisterInstruction.Add("7001", HLT);
            RegisterInstruction.Add("f800", INP);
            RegisterInstruction.Add("f400", OUT);
            RegisterInstruction.Add("f200", SkI);
            RegisterInstruction.Add("f100", SkO);
            RegisterInstruction.Add("f080", ION);
            RegisterInstruction.Add("f040", IOF);
        }

        #endregion Constructors and Destructors

        #region Public Properties

        public static Dictionary<string, Action<Emulator>> RegisterInstruction { get; set; }

        #endregion Public Properties

        #region Public Methods and Operators

        public static void CLA(Emulator context)
        {
            context.Cpu.ComputerRegisters[CPU.Registers.AC] = 0;
            context.SaveCurrentT("T4");
        }

        public static void CLE(Emulator context)
        {
            context.Cpu.ComputerFlags[CPU.Flags.E] = false;
            context.SaveCurrentT("T4");
        }

        public static void CMA(Emulator context)
        {
            // ~ works on AC promoted to int, and the cast back to short keeps the low 16 bits, so
            // 0x00FF becomes 0xFF00.
            context.Cpu.ComputerRegisters[CPU.Registers.AC] = (short)~context.Cpu.ComputerRegisters[CPU.Registers.AC];
            context.SaveCurrentT("T4");
        }

        public static void CME(Emulator context)
        {
            context.Cpu.ComputerFlags[CPU.Flags.E] = !context.Cpu.ComputerFlags[CPU.Flags.E];
            context.SaveCurrentT("T4");
        }

        /// <summary>
        /// Circulate right: bit 1 of AC goes into E, and the old E goes into bit 16.
        /// </summary>
        public static void CIR(Emulator context)
        {
            var tempE = context.Cpu.ComputerFlags[CPU.Flags.E];
            var tempAc = context.Cpu.ComputerRegisters[CPU.Registers.AC];
            context.Cpu.ComputerFlags[CPU.Flags.E] = tempAc.GetBits(1) == 1;
            // On a short, >>= is an arithmetic shift, so bit 16 after the shift repeats the old
            // sign bit, and the next line overwrites it with the old E. For example, AC 0x0003
            // with E false gives E true and AC 0x0001.
            tempAc >>= 1;
            tempAc = tempAc.SetBit(16, tempE);
            context.Cpu.ComputerRegisters[CPU.Registers.AC] = tempAc;
            context.SaveCurrentT("T4");
        }

        /// <summary>
        /// Circulate left: bit 16 of AC goes into E, and the old E goes into bit 1.
        /// </summary>
        public static void CIL(Emulator context)
        {
            var tempE = context.Cpu.ComputerFlags[CPU.Flags.E];
            var tempAc = context.Cpu.ComputerRegisters[CPU.Registers.AC];
            context.Cpu.ComputerFlags[CPU.Flags.E] = tempAc.GetBits(16) == 1;
            // The shift drops the old bit 16 and leaves bit 1 zero, which SetBit then fills with
            // the old E. For example, AC 0x8000 with E true gives E true and AC 0x0001.
            tempAc <<= 1;
            tempAc = tempAc.SetBit(1, tempE);
            context.Cpu.ComputerRegisters[CPU.Registers.AC] = tempAc;
            context.SaveCurrentT("T4");
        }

        public static void INC(Emulator context)
        {
            // The increment runs in the default unchecked context, so 0x7FFF wraps to 0x8000
            // (-32768), and E is not changed.
            context.Cpu.ComputerRegisters[CPU.Registers.AC]++;
            context.SaveCurrentT("T4");
        }

        /// <summary>
        /// skip if plus 
        /// </summary>
        public static void SPA(Emulator context)
        {
            if (!context.Cpu.ComputerRegisters[CPU.Registers.AC].IsNegative())
            {
                // A skip is one more increment of PC, which passes over the next word; SNA, SZA,
                // SZE, SkI and SkO skip the same way.
                context.Cpu.ComputerRegisters[CPU.Registers.PC]++;
            }
            context.SaveCurrentT("T4");
        }

        /// <summary>
        /// skip if minus
        /// </summary>
        public static void SNA(Emulator context)
        {
            if (context.Cpu.ComputerRegisters[CPU.Registers.AC].IsNegative())
            {
                context.Cpu.ComputerRegisters[CPU.Registers.PC]++;
            }
            context.SaveCurrentT("T4");
        }

        /// <summary>
        /// skip if zero
        /// </summary>
        public static void SZA(Emulator context)
        {
            // Only an AC of exactly zero causes the skip.
            if (context.Cpu.ComputerRegisters[CPU.Registers.AC] == 0)
            {
                context.Cpu.ComputerRegisters[CPU.Registers.PC]++;
            }
            context.SaveCurrentT("T4");
        }

        /// <summary>
        /// skip if zero flag
        /// </summary>
        public static void SZE(Emulator context)
        {
            // Tests that E is clear; a set E falls through without a skip.
            if (context.Cpu.ComputerFlags[CPU.Flags.E] == false)
            {
                context.Cpu.ComputerRegisters[CPU.Registers.PC]++;
            }
            context.SaveCurrentT("T4");
        }

        public static void HLT(Emulator context)
        {
            // Only the S flag changes; AC, PC and the other registers keep their values.
            context.Cpu.ComputerFlags[CPU.Flags.S] = false;
            context.SaveCurrentT("T4");
        }

        public static void INP(Emulator context)
        {
            // SetBits places INPR into AC bits 1 through 8. FGI is then cleared, so a later SkI
            // does not skip until FGI is set again.
            context.Cpu.ComputerRegisters[CPU.Registers.AC] = context.Cpu.ComputerRegisters[CPU.Registers.AC].SetBits(context.Cpu.ComputerRegisters[CPU.Registers.INPR], 1, 8);
            context.Cpu.ComputerFlags[CPU.Flags.FGI] = false;
            context.SaveCurrentT("T4");
        }

        public static void OUT(Emulator context)
        {
            // The same pattern in the other direction: AC goes into OUTR bits 1 through 8 and FGO
            // is cleared, so SkO will not skip until FGO is set again.
            context.Cpu.ComputerRegisters[CPU.Registers.OUTR] = context.Cpu.ComputerRegisters[CPU.Registers.OUTR].SetBits(context.Cpu.ComputerRegisters[CPU.Registers.AC], 1, 8);
            context.Cpu.ComputerFlags[CPU.Flags.FGO] = false;
            context.SaveCurrentT("T4");
        }

        /// <summary>
        /// skip if input flag
        /// </summary>
        public static void SkI(Emulator context)
        {
            if (context.Cpu.ComputerFlags[CPU.Flags.FGI])
            {
                context.Cpu.ComputerRegisters[CPU.Registers.PC]++;
            }
            context.SaveCurrentT("T4");
        }

        /// <summary>
        /// skip if output flag
        /// </summary>
        public static void SkO(Emulator context)
        {
            if (context.Cpu.ComputerFlags[CPU.Flags.FGO])
            {
                context.Cpu.ComputerRegisters[CPU.Registers.PC]++;
            }
            context.SaveCurrentT("T4");
        }

        public static void ION(Emulator context)
        {
            // ION and IOF only set or clear IEN; no register changes.
            context.Cpu.ComputerFlags[CPU.Flags.IEN] = true;
            context.SaveCurrentT("T4");
        }

        public static void IOF(Emulator context)
        {
            context.Cpu.ComputerFlags[CPU.Flags.IEN] = false;
            context.SaveCurrentT("T4");
        }

        public static void AND(Emulator context)
        {
            var ar = context.Cpu.ComputerRegisters[CPU.Registers.AR];
            // AR already holds the operand address, so the read uses Direct mode, and the short is
            // reinterpreted as ushort to form the address.
            context.Cpu.ComputerRegisters[CPU.Registers.DR] = context.Memory.Read((ushort)ar, AddressModes.Direct);
            context.SaveCurrentT("T4");
            var dr = context.Cpu.ComputerRegisters[CPU.Registers.DR];
            var ac = context.Cpu.ComputerRegisters[CPU.Registers.AC];
            // The T4 mark comes while the operand is in DR and AC still holds its old value; the
            // AND result reaches AC at T5.
            context.Cpu.ComputerRegisters[CPU.Registers.AC] = (short)(ac & dr);
            context.SaveCurrentT("T5");
        }

        public static void ADD(Emulator context)
        {
            var ar = context.Cpu.ComputerRegisters[CPU.Registers.AR];
            context.Cpu.ComputerRegisters[CPU.Registers.DR] = context.Memory.Read((ushort)ar, AddressModes.Direct);
            context.SaveCurrentT("T4");
            var dr = context.Cpu.ComputerRegisters[CPU.Registers.DR];
            var ac = context.Cpu.ComputerRegisters[CPU.Registers.AC];
            // The checked add of the unsigned words throws on a carry out of bit 16; E then
            // records the carry and AC keeps the wrapped sum. For example -1 + 1 gives 0 with E set.
            try
            {
                // Masking with 0xFFFF turns each word into its unsigned value, 0 to 65535, before
                // adding. For example, 0x7FFF + 0x0001 is 0x8000 with no carry, so AC becomes
                // -32768 and E is cleared.
                context.Cpu.ComputerRegisters[CPU.Registers.AC] = (short)checked((ushort)((dr & 0xFFFF) + (ac & 0xFFFF)));
                context.Cpu.ComputerFlags[CPU.Flags.E] = false;
                context.SaveCurrentT("T5");
            }
            catch (Exception)
            {
                // dr + ac is computed as an int and cast without checking, which keeps the low 16
                // bits of the sum.
                context.Cpu.ComputerRegisters[CPU.Registers.AC] = (short)(dr + ac);
                context.Cpu.ComputerFlags[CPU.Flags.E] = true;
                context.SaveCurrentT("T5");
            }
        }

        public static void LDA(Emulator context)
        {
            var ar = context.Cpu.ComputerRegisters[CPU.Registers.AR];
            context.Cpu.ComputerRegisters[CPU.Registers.DR] = context.Memory.Read((ushort)ar, AddressModes.Direct);
            context.SaveCurrentT("T4");
            var dr = context.Cpu.ComputerRegisters[CPU.Registers.DR];
            // LDA follows the same two steps as AND and ADD, with DR copied unchanged into AC at
            // T5.
            context.Cpu.ComputerRegisters[CPU.Registers.AC] = dr;
            context.SaveCurrentT("T5");
        }

        public static void STA(Emulator context)
        {
            var ar = context.Cpu.ComputerRegisters[CPU.Registers.AR];
            var ac = context.Cpu.ComputerRegisters[CPU.Registers.AC];
            // STA finishes in one step at T4: AC goes to the address in AR and no register
            // changes.
            context.Memory.Write(ac, (ushort)ar, AddressModes.Direct);
            context.SaveCurrentT("T4");
        }

        public static void BUN(Emulator context)
        {
            var ar = context.Cpu.ComputerRegisters[CPU.Registers.AR];
            // BUN is a single transfer, AR into PC, at T4.
            context.Cpu.ComputerRegisters[CPU.Registers.PC] = ar;
            context.SaveCurrentT("T4");
        }

        public static void BSA(Emulator context)
        {
            var ar = context.Cpu.ComputerRegisters[CPU.Registers.AR];
            var pc = context.Cpu.ComputerRegisters[CPU.Registers.PC];
            // The current PC is stored at M[AR], and execution continues at AR+1. For example, PC
            // 0x021 and AR 0x135 store 0x021 at 0x135 and set PC to 0x136.
            context.Memory.Write(pc, (ushort)ar, AddressModes.Direct);
            // AR is incremented in the register itself, so at the T4 mark AR already holds the
            // address that PC receives at T5.
            context.Cpu.ComputerRegisters[CPU.Registers.AR]++;
            context.SaveCurrentT("T4");
            context.Cpu.ComputerRegisters[CPU.Registers.PC] = context.Cpu.ComputerRegisters[CPU.Registers.AR];
            context.SaveCurrentT("T5");
        }

        public static void ISZ(Emulator context)
        {
            var ar = context.Cpu.ComputerRegisters[CPU.Registers.AR];
            context.Cpu.ComputerRegisters[CPU.Registers.DR] = context.Memory.Read((ushort)ar, AddressModes.Direct);
            context.SaveCurrentT("T4");
            // DR is incremented in the default unchecked context and written back to the same
            // address before the zero test. For example, a stored -1 becomes 0, that 0 is stored,
            // and PC is incremented so the next word is skipped.
            context.Cpu.ComputerRegisters[CPU.Registers.DR]++;
            context.SaveCurrentT("T5");
            context.Memory.Write(context.Cpu.ComputerRegisters[CPU.Registers.DR], (ushort)ar, AddressModes.Direct);
            if (context.Cpu.ComputerRegisters[CPU.Registers.DR] == 0)
            {
                context.Cpu.ComputerRegisters[CPU.Registers.PC]++;
            }
            context.SaveCurrentT("T6");
        }

        #endregion Public Methods and Operators
    }
}
