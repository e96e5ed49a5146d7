/*
 * Models the emulated machine's registers and flags as two dictionaries keyed by the Registers and
 * Flags enums. Every enum member is present from construction. One shared instance is reachable
 * through Current, and Clone makes independent copies of the register and flag values, so a saved
 * state does not change when the live one does.
 */
namespace ManoMachine.Emulator.CPU
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion Using Directives

    public class Cpu : ICloneable
    {
        #region Static Fields

        private static Cpu cpu = new Cpu();

        #endregion Static Fields

        #region Constructors and Destructors

        /// <summary>
        /// Adds one entry per enum value, with registers at zero and flags false, so that later
        /// reads by any Registers or Flags key find an existing entry.
        /// </summary>
        private Cpu()
        {
            var values = typeof(Registers).GetEnumValues();
            this.ComputerRegisters = new Dictionary<Registers, short>();
            foreach (var value in values)
            {
                this.ComputerRegisters.Add((Registers)value, 0);
            }

            var flagsValue = typeof(Flags).GetEnumValues();
            this.ComputerFlags = new Dictionary<Flags, bool>();
            foreach (var flag in flagsValue)
            {
                this.ComputerFlags.Add((Flags)flag, false);
            }
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// The instance is created once, when the type is initialized, and every caller of Current
        /// gets that same object.
        /// </summary>
        public static Cpu Current
        {
            get { return cpu; }
        }

        public string TName { get; set; }

        #endregion Public Properties

        #region Properties

        public Dictionary<Flags, bool> ComputerFlags { get; private set; }

        public Dictionary<Registers, short> ComputerRegisters { get; private set; }

        #endregion Properties

        #region Public Methods and Operators

        /// <summary>
        /// Builds a fresh Cpu, which already holds every key, then overwrites its entries with this
        /// instance's values. The new dictionaries are separate objects, so changing the copy
        /// leaves the source untouched.
        /// </summary>
        public object Clone()
        {
            Cpu newCpu = new Cpu();
            foreach (var item in this.ComputerRegisters)
            {
                newCpu.ComputerRegisters[item.Key] = item.Value;
            }

            foreach (var item in this.ComputerFlags)
            {
                newCpu.ComputerFlags[item.Key] = item.Value;
            }

            return newCpu;
        }

        #endregion Public Methods and Operators
    }
}
