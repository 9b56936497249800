/*
 * Bit flags that pick which shared client scripts get registered, combinable with bitwise OR.
 */
using System;

namespace CysaRix.CalendarPro.Common {
    [Flags]
    public enum          EResourceScript {
        JQuery        = 1,
        MoveManager   = 2,
        Debug         = 1 << 30
    }
}
