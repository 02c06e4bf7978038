/*
 * Creature keywords as bit flags that combine with bitwise OR; for example, Trample | Unblockable
 * is 6.
 */
using System;

namespace Averrunes.Engine.State;

[Flags]
public enum Keywords
{
    None = 0,
    FirstStrike = 1 << 0,
    Trample = 1 << 1,
    Unblockable = 1 << 2,
}
