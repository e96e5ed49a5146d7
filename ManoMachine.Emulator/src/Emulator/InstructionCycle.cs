/*
 * Pairs one instruction's machine-code text with an observable list of Cpu states gathered for it.
 * LastCpu gives the newest entry in that list, or null while the list is still empty.
 */
namespace ManoMachine.Emulator.Emulator
{
    #region Using Directives

    using System.Collections.ObjectModel;
    using System.Linq;

    using ManoMachine.Emulator.CPU;

    #endregion Using Directives

    public class InstructionCycle
    {
        #region Constructors and Destructors

        public InstructionCycle()
        {
            // The list is created here and its setter is private, so other code adds to it instead
            // of replacing it.
            this.TsHistory = new ObservableCollection<Cpu>();
        }

        #endregion Constructors and Destructors

        #region Fields

        private string _instructionMachineCode;

        #endregion Fields

        #region Public Properties

        public string InstructionMachineCode
        {
            get
            {
                return this._instructionMachineCode;
            }
            set
            {
                this._instructionMachineCode = value;
            }
        }

        public Cpu LastCpu
        {
            get
            {
                return this.TsHistory.LastOrDefault();
            }
        }

        public ObservableCollection<Cpu> TsHistory { get; private set; }

        #endregion Public Properties
    }
}
