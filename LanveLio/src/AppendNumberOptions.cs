/*
 * Bit flags that combine with OR; None sets no bit.
 */
using System;

namespace LanveLio
{
    [Flags]
    public enum AppendNumberOptions
    {
        None        = 0,
        PositiveSign= 1, // "+"
        NumberGroup = 2, // "."
    }
}
