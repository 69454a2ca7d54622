/*
 * Decodes a pair of messages into one two-lead ECG sample. The result holds each lead's raw 10-bit
 * value, a 4-bit sequence number split across the two messages, and both leads converted to
 * millivolts. Both source messages are kept in MessageInfo.
 */
using System;
    
namespace GalraRix
{
    public sealed class ECGSemMessageEventArgs : SemMessageEventArgs
    {
        #region Constructors

        public ECGSemMessageEventArgs(SemMessage ecgLeadOne, SemMessage ecgLeadTwo, bool isEq01)
            : base()
        {
            // Set info
            LeadOneRaw = (UInt16)(ecgLeadOne.Data & 0x03ff);
            LeadTwoRaw = (UInt16)(ecgLeadTwo.Data & 0x03ff);
            // Bits 10–11 of lead one become sequence bits 0–1. Bits 10–11 of lead two, shifted
            // right by 8 and masked with 0x0C, become bits 2–3, so the sequence runs from 0 to 15.
            SequenceNumber = (byte)(((ecgLeadOne.Data >> 10) & 0x0003) | ((ecgLeadTwo.Data >> 8) & 0x000C));

            // Subtracting 512 centres the range on zero. Example: raw 612 with isEq01 false gives
            // 100 × 0.010989 = 1.0989 mV, and raw 0 gives about −5.63 mV.
            LeadOne_mV = (LeadOneRaw - 512) * (isEq01 ? 0.010146 : 0.010989);
            LeadTwo_mV = (LeadTwoRaw - 512) * (isEq01 ? 0.010146 : 0.010989);

            MessageInfo = new SemMessage[] { ecgLeadOne, ecgLeadTwo };
        }

        #endregion

        #region Public Member Variables

        public UInt16 LeadOneRaw
        {
            get { return leadOneRaw; }
            set { leadOneRaw = value; }
        }

        public UInt16 LeadTwoRaw
        {
            get { return leadTwoRaw; }
            set { leadTwoRaw = value; }
        }

        public Byte SequenceNumber
        {
            get { return sequenceNumber; }
            set { sequenceNumber = value; }
        }

        public double LeadOne_mV
        {
            get { return leadOne; }
            set { leadOne = value; }
        }

        public double LeadTwo_mV
        {
            get { return leadTwo; }
            set { leadTwo = value; }
        }

        #endregion

        #region Private Properties

        private UInt16 leadOneRaw;
        private UInt16 leadTwoRaw;
        private Byte sequenceNumber;
        private double leadOne;
        private double leadTwo;

        #endregion

        #region Override Members

        public override string ToString()
        {
            return "Lead One Raw: " + LeadOneRaw + " Lead Two Raw: " + LeadTwoRaw +
                " Sequence: " + SequenceNumber + " Lead One: " + LeadOne_mV + " Lead Two: " + LeadTwo_mV;
        }

        #endregion

    }
}
