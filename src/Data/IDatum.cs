/*
 * Declares a change event that passes no value to its handlers.
 */
using System;

namespace Taldavex.Data
{
    public interface IDatum
    {
        event Action UntypedOnChange;
    }
}
