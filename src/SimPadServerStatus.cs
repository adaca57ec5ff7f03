/*
 * Four unnumbered states run 0 to 3, so the default is Unknown.
 */
using System;

namespace ObbeNor
{
    enum SimPadServerStatus
    {
        Unknown,
        Error,
        Progress,
        Succeeded
    }
}
