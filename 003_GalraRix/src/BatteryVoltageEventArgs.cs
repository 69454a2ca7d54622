/*
 * Converts one or two raw SemMessage readings into a millivolt value tagged with the battery it
 * came from, and keeps the source messages in MessageInfo. The one-message constructor scales Data
 * for the internal battery; for the external battery it gives -1 when Data is below 2048 and
 * otherwise scales only the low 11 bits. The two-message constructor takes the raw reading as it
 * is and scales the regulated one.
 */
namespace GalraRix
{
    public sealed class BatteryVoltageEventArgs : SemMessageEventArgs
    {
        public BatteryVoltageEventArgs(SemMessage msg, bool isExternalBattery)
        {
            Regulated_mV = null;
            if (isExternalBattery)
            {
                Type = VoltageBatteryType.External;
                // Data below 2048 has bit 11 clear.
                if (msg.Data < 2048)
                {
                    Charge_mV = -1;
                }
                else
                {
                    // Example: Data 2304 masks to 256, and 0.0029325513 × 256 × 2000 ≈ 1501.47,
                    // which rounds to 1501.
                    Charge_mV = (short)System.Math.Round(0.0029325513f * (msg.Data & 0x7FF) * 2000f, 0, System.MidpointRounding.AwayFromZero);
                }
            }
            else
            {
                Type = VoltageBatteryType.SEM;
                // Unlike the external path, Data is not masked here; Data 1400 gives about
                // 8211.14, which rounds to 8211.
                Charge_mV = (short)System.Math.Round(0.0029325513f * msg.Data * 2000f, 0, System.MidpointRounding.AwayFromZero);
            }
            MessageInfo = new SemMessage[] { msg };
        }

        public BatteryVoltageEventArgs(SemMessage regulatedVoltage, SemMessage externalBatteryRawVoltage)
        {
            Type = VoltageBatteryType.ExternalV2;
            // Cast straight to short with no scaling.
            Charge_mV = (short)externalBatteryRawVoltage.Data;
            Regulated_mV = (short)System.Math.Round(0.0029325513f * (regulatedVoltage.Data & 0x7FF) * 2000f, 0, System.MidpointRounding.AwayFromZero);
            MessageInfo = new SemMessage[] { regulatedVoltage, externalBatteryRawVoltage };
        }

        public short Charge_mV { get; set; }
        public VoltageBatteryType Type { get; set; }
        public short? Regulated_mV { get; set; }

        public override string ToString()
        {
            if (Type == VoltageBatteryType.External)
            {
                return "Ext.Battery.Charge=" + Charge_mV;
            }
            if (Type == VoltageBatteryType.ExternalV2)
            {
                return "Batt.Charge=" + Charge_mV + "; Ext.Input=" + Regulated_mV + "; Ext.Battery.Status";
            }
            return "Int.Battery.Charge=" + Charge_mV;
        }
    }
}
