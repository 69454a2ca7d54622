using System;
namespace GalraRix
{
    /// <summary>
    /// Event args for the data integrity event.
    /// </summary>
    public sealed class SemDataIntegrityEventArgs : EventArgs
    {
        #region members

        /// <summary>
        /// Describes the potential reasons for a integrity event.
        /// </summary>
        public enum IntegrityReason
        {
            /// <summary>
            /// Restored is zero so a default-initialised reason reads as data restored, not as a
            /// loss.
            /// </summary>
            Restored = 0,
            None = Restored,
            DropFine = 1,
            DropCoarse = 2,
            Stalled = 3,
        }
        /// <summary>
        /// Gets the integrity reason. If integrity was restored, Reason is IntegrityReason.Restored.
        /// </summary>
        public IntegrityReason Reason { get; private set; }

        /// <summary>
        /// Gets an approximate loss value: amount of data lost, if determinable.
        /// </summary>
        public int? ApproximateLoss { get; private set; }

        #endregion

        #region ctors

        /// <summary>
        /// Constructs a data integrity event.
        /// </summary>
        /// <param name="reason">The reason for data integrity loss.</param>
        /// <param name="approxLoss">The approximate amount of data lost.</param>
        public SemDataIntegrityEventArgs(IntegrityReason reason, int? approxLoss = null)
        {
            // ApproximateLoss stays null when the amount lost cannot be determined; zero would
            // mean nothing was lost.
            Reason = reason;
            ApproximateLoss = approxLoss;
        }

        #endregion
    }
}
