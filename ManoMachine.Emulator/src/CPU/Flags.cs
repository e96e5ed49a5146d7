/*
 * Numbers seven CPU flags with byte values 0 through 6.
 */
namespace ManoMachine.Emulator.CPU
{
    public enum Flags : byte
    {
        E = 0,
        I = 1,
        S = 2,
        FGI = 3,
        FGO = 4,
        IEN = 5,
        R = 6
    }
}
