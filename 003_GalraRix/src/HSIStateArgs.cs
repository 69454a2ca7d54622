using System;

namespace GalraRix {
    /// <summary>
    /// Carries a snapshot of HSI state flags to event handlers; the flags are fixed at
    /// construction.
    /// </summary>
    public sealed class HSIStateArgs : EventArgs {
        private readonly HSIStateFlags _flags;

        public HSIStateArgs(HSIStateFlags flags) {
            _flags = flags;
        }

        public HSIStateFlags Flags { get { return _flags; } }
    }
}
