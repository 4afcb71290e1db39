// Stand-in for Ixvera.Proglibs.Dus, the runtime's assertion support that src/ imports.
using System;

namespace Ixvera.Proglibs.Dus {
    public static class Dus {
        /// <summary>Throws with the message when the condition is false; the category is not used.</summary>
        public static void Assert(bool condition, string message, string category = null) {
            if (!condition) {
                Fatal(message);
            }
        }

        public static void Fatal(string message) => throw new InvalidOperationException(message);
    }
}
