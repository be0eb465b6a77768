using System.Diagnostics;

namespace Taldavex.Promise
{
    /// <summary>
    /// A deferred that carries no value of its own.
    /// </summary>
    public class Deferred : Deferred<object>
    {
        public Deferred(StackFrame frame = null) : base(frame) { }

        public Deferred(string name, StackFrame frame = null) : base(name, frame) { }
    }
}
