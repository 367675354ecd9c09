// Stand-in for the host framework's LiveAccessScope: how a primitive's value is reached, by polling it or from the program.
namespace NationalInstruments.LiveUI
{
    public enum LiveAccessScope
    {
        Programmatic,
        Pollable,
    }
}
