/*
 * Combines two message bytes into a 16-bit step count.
 */
using System;

namespace GalraRix
{
    /// <summary>
    /// Accelerometer Step Count event args class
    /// </summary>
    public sealed class StepCountEventArgs : SemMessageEventArgs
    {
        #region Private variables
        private Int32 _count = 0;
        #endregion

        #region Constructors
        public StepCountEventArgs( SemMessage stepCountHigh, SemMessage stepCountLow )
        {
            // Each part is masked to its low 8 bits and the high byte comes first, so the range is
            // 0 to 65535; for example, high 1 and low 44 give 300. The argument order is high,
            // then low.
            this.Count = ( ( stepCountHigh.Data & 255 ) * 256 ) + ( stepCountLow.Data & 255 );
            this.MessageInfo = new[] { stepCountHigh, stepCountLow };
        }
        #endregion

        #region Properties
        public Int32 Count { get { return this._count; } set { this._count = value; } }
        #endregion

        #region Public methods
        public override String ToString()
        {
            return "Accelerometer Step Count (session lifetime): " + this.Count;
        }
        #endregion
    }
}
