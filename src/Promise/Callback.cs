/*
 * Holds an action and one of three Condition values, both set once in the constructor and
 * read-only afterwards.
 */
using System;

namespace Taldavex.Promise
{
    internal class Callback
    {
        public enum Condition
        {
            Always,
            Success,
            Fail
        }

        public Callback( Action f, Condition cond ) {
            F = f;
            Cond = cond;
        }

        public Action F { get; private set; }
        public Condition Cond { get; private set; }
    }
}
