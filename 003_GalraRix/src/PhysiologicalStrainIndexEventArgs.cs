/*
 * Turns one SemMessage into a physiological strain index by dividing its Data by 10.0, so a Data
 * of 25 gives a PSI of 2.5. The message is kept in MessageInfo.
 */
namespace GalraRix
{
    public sealed class PhysiologicalStrainIndexEventArgs : SemMessageEventArgs
    {
        private double _psi;

        public PhysiologicalStrainIndexEventArgs(SemMessage psiInfo)
        {
            PSI = psiInfo.Data/10.0;
            MessageInfo = new[] {psiInfo};
        }

        public double PSI
        {
            get { return _psi; }
            set { _psi = value; }
        }

        public override string ToString()
        {
            return "PSI = " + PSI;
        }
    }
}
