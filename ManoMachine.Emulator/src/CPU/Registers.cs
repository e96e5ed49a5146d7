/*
 * Numbers eight CPU registers with byte values 0 through 7.
 */
namespace ManoMachine.Emulator.CPU
{
    public enum Registers : byte
    {
        AR = 0,
        AC = 1,
        IR = 2,
        TR = 3,
        PC = 4,
        DR = 5,
        INPR = 6,
        OUTR = 7
    }
}
