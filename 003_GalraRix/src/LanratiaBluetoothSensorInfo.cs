using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace GalraRix
{
    /// <summary>
    /// This class defines a bluetooth device supported by Lanratia and provides the bluetooth
    /// parameters necessary to bond and stream from the device. It supports the EQ-01 and EQ-02
    /// versions of the Lanratia SEMs. The EQ-02 running the LifeMonitor HDP service additionally
    /// requires the sensor's pin code to bond.
    /// </summary>
    public class LanratiaBluetoothSensorInfo
      : INotifyPropertyChanged, IEquatable<LanratiaBluetoothSensorInfo>
    {
        #region Constructors

        /// <summary>
        /// Create a new Lanratia Bluetooth SEM definition given it's Bluetooth address.
        /// By default, no pin code will be supplied, which is suitable
        /// for the EQ-01 or EQ-02 when not running the LifeMonitor HDP service.
        /// For the EQ-02 running the LifeMonitor HDP service, use the other constructor
        /// which takes the sensor's 4-digit pin code
        /// </summary>
        /// <param name="addressOfDevice">The address of the device.</param>
        /// <exception cref="System.ArgumentNullException">The specified address was null, empty, or all white-space</exception>
        public LanratiaBluetoothSensorInfo(String addressOfDevice)
        {
            // Only the one-argument constructor validates the address; the Address setter itself
            // indexes the first character and would throw on an empty string.
            if (String.IsNullOrWhiteSpace(addressOfDevice))
            {
                throw new ArgumentNullException("addressOfDevice");
            }

            // Setting through the property normalises brackets and case and raises change
            // notifications, even though no handler can be attached yet.
            Address = addressOfDevice;
            PinCode = null;
        }

        /// <summary>
        /// Create a new LifeMonitor Bluetooth SEM definition given it's Bluetooth address and pin code.
        /// By default, no pin code will be supplied, which is suitable
        /// for the EQ-01 or EQ-02 when not running the LifeMonitor HDP service.
        /// For the EQ-02 running the LifeMonitor HDP service, this constructor
        /// which takes the sensor's 4-digit pin code is required to bond.
        /// </summary>
        public LanratiaBluetoothSensorInfo(String addressOfDevice, String pinCode) : this(addressOfDevice)
        {
            // The pin code is not validated; null, empty or non-hex values are stored as given.
            PinCode = pinCode;
        }
        #endregion

        #region Properties

        // Backing values for properties
        private string m_name;
        private string m_address;
        private string m_pincode;
        private bool m_enabledState;
        private bool m_availableState = false;
        private PropertyChangedEventHandler m_propertyChanged = null;
        // Internal
        private String m_addressNoBrackets = String.Empty;
        private String m_addressWithBrackets = String.Empty;
        private DateTime m_lastUsed = DateTime.MaxValue;

        /// <summary>
        /// Device's Name from Windows (should be of a standard format for Lanratia devices).
        /// Falls back to the bracketed address when no name has been set.
        /// </summary>
        public string Name
        {
            get { return m_name ?? m_addressWithBrackets; }
            set { m_name = value; }
        }

        /// <summary>
        /// Get the Bluetooth address of the device on this pc with brackets
        /// around the identifier i.e. "(AA:BB:CC:DD:EE:FF)"
        /// </summary>
        public string Address
        {
            get { return m_addressWithBrackets; }
            set
            {
                // AddressNoBrackets is derived from the upper-cased copy, while the bracketed form
                // keeps the caller's casing, so Equals on Address is case sensitive.
                m_addressWithBrackets = value.Trim();
                m_addressNoBrackets = m_addressWithBrackets.ToUpper();
                // Brackets will normally be there, but they are sometimes missing
                if (m_addressWithBrackets[0] != '(')
                    m_addressWithBrackets = m_addressWithBrackets.Insert(0, "(");
                else
                    m_addressNoBrackets = m_addressNoBrackets.Substring(1);
                // For "AA:BB" the results are "(AA:BB)" and "AA:BB"; for "(aa:bb)" they are
                // "(aa:bb)" and "AA:BB".
                if (m_addressWithBrackets[m_addressWithBrackets.Length - 1] != ')')
                    m_addressWithBrackets += ")";
                else
                    m_addressNoBrackets = m_addressNoBrackets.Remove(m_addressNoBrackets.Length - 1);
                // Both names are raised on every set, even when the value did not change.
                NotifyPropertyChanged("Address");
                NotifyPropertyChanged("AddressNoBrackets");
            }
        }

        /// <summary>
        /// Bluetooth address of the device in upper case without the surrounding brackets
        /// </summary>
        public string AddressNoBrackets
        {
            get { return m_addressNoBrackets; }
        }


        /// <summary>
        /// For LifeMonitor HDP only the 4-digit hexadecimal pin code loaded into the sensor.
        /// Set this to the default pin code loaded into a sensor when it's "rebirthed."
        /// </summary>
        public string PinCode
        {
            get { return m_pincode; }
            set { m_pincode = value; }
        }

        public bool Enabled
        {
            get
            {
                return m_enabledState;
            }
            set
            {
                // LastUsed is stamped only on a true-to-false transition, so it records when the
                // device stopped being used; until then it stays at DateTime.MaxValue.
                if ((m_enabledState == true) && (value == false))
                {
                    LastUsed = DateTime.Now;
                }

                m_enabledState = value;
                NotifyPropertyChanged("Enabled");
            }
        }

        public bool Available
        {
            get { return m_availableState; }

            set
            {
                if (value != m_availableState)
                {
                    m_availableState = value;
                    NotifyPropertyChanged("Available");
                }
            }
        }

        public DateTime LastUsed
        {
            get { return m_lastUsed; }

            set
            {
                if (m_lastUsed != value)
                {
                    m_lastUsed = value;
                    NotifyPropertyChanged("LastUsed");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free add: retry the combine until no other thread has replaced the delegate
                // in between, so concurrent subscriptions are not lost.
                PropertyChangedEventHandler localHandler =
                    m_propertyChanged;
                PropertyChangedEventHandler oldHandler;
                do
                {
                    oldHandler = localHandler;
                    localHandler = System.Threading.Interlocked.CompareExchange(
                        ref m_propertyChanged,
                        oldHandler + value,
                        oldHandler);
                }
                while (localHandler != oldHandler);
            }
            remove
            {
                // Same compare-and-swap loop as add, so a concurrent add and remove cannot
                // overwrite each other.
                PropertyChangedEventHandler localHandler =
                    m_propertyChanged;
                PropertyChangedEventHandler oldHandler;
                do
                {
                    oldHandler = localHandler;
                    localHandler = System.Threading.Interlocked.CompareExchange(
                        ref m_propertyChanged,
                        oldHandler - value,
                        oldHandler);
                }
                while (localHandler != oldHandler);
            }
        }
        #endregion

        #region Helpers
        private void NotifyPropertyChanged(String propertyName)
        {
            // Copy the delegate to a local so a concurrent unsubscribe cannot null it between the
            // check and the call.
            PropertyChangedEventHandler handler = m_propertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region IEqualityComparer
        public override bool Equals(object obj)
        {
            LanratiaBluetoothSensorInfo sensor = obj as LanratiaBluetoothSensorInfo;
            if (sensor == null) return false;
            // Identity is the bracketed address only; name, pin code and state are ignored, and
            // GetHashCode uses the same key so instances can serve as dictionary keys.
            return this.Address.Equals(sensor.Address);
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }

        public bool Equals(LanratiaBluetoothSensorInfo other)
        {
            if (other == null) return false;
            return this.Address.Equals(other.Address);
        }
        #endregion
    }

}
