using Microsoft.Win32;
using System;

namespace GalraRix
{
    /// <summary>
    /// Encapsulation class for reading/writing individual registry key values.
    /// </summary>
    public sealed class RegistryHelper
    {
        /// <summary>
        /// Root subkey of the SDK's own settings, below HKCU\Software (or HKLM\Software).
        /// </summary>
        public const string RegistryPath = "GalraRix";

        private RegistryKey regkey;
        private string roottree;

        /// <summary>
        /// Initialize class and set the root tree for all actions
        /// </summary>
        /// <param name="root">Root location (subkey) to begin general read/write access.</param>
        public RegistryHelper(string root)
        {
            // Every path is rooted under HKCU\Software\<root>, so an empty root yields "Software\"
            // plus a trailing separator.
            roottree = @"Software\" + root;
            // Opening writable creates the root key if absent, so later HKCU writes find it; the
            // handle is closed at once and regkey is reused by each accessor.
            regkey = CreateKey(string.Empty, true);

            regkey.Close();
        }

        public int GetInt(string name, int defaultValue)
        {
            // Only a registry DWORD comes back as int; a string value such as "5" fails the cast
            // and yields the default.
            int? result = this[name] as int?;
            if (result == null)
                return defaultValue;
            else
                return result.Value;
        }

        public string GetString(string name, string defaultValue)
        {
            object objval = this[name];
            String val = objval as string;
            if (val == null)
                val = defaultValue;
            return val;
        }

        public bool GetBoolean(string name, bool defaultValue)
        {
            // The default is passed as its own ToString text, so a missing value parses back to
            // defaultValue; a stored value that is not "True" or "False" (any case) also gives the
            // default.
            string strval = GetString(name, defaultValue.ToString());
            if (strval == null)
                return false;

            bool result = false;
            if (!bool.TryParse(strval, out result))
                return defaultValue;

            return result;
        }


        /// <summary>
        /// Set or retrieve the value of a registry value, within the provided sub-key.
        /// </summary>
        /// <param name="name">Key name to create/set</param>
        /// <returns>Current value or null</returns>
        public object this[string name]
        {
            get
            {
                int iIndex;
                object obKeyVal = null;

                try
                {
                    // A name may carry a subkey path; text after the last backslash is the value
                    // name, text before it is the subkey below the root.
                    iIndex = name.LastIndexOf(@"\");

                    // 1. First look in users HKCU registry hive
                    regkey = CreateKey(name, false);

                    if (null != regkey)
                    {
                        if (-1 != iIndex)
                        {
                            obKeyVal = regkey.GetValue(name.Substring(iIndex + 1, name.Length - iIndex - 1));
                        }
                        else
                        {
                            obKeyVal = regkey.GetValue(name);
                        }

                        regkey.Close();
                    }

                    // 2. Second if key combination is not in HKCU look in HKLM
                    if (null == obKeyVal)
                    {
                        // HKLM is consulted only when HKCU gave null, so a per-user value always
                        // overrides the machine-wide one.
                        regkey = CreateKeyHKLM(name);

                        if (null != regkey)
                        {
                            if (-1 != iIndex)
                            {
                                obKeyVal = regkey.GetValue(name.Substring(iIndex + 1, name.Length - iIndex - 1));
                            }
                            else
                            {
                                obKeyVal = regkey.GetValue(name);
                            }

                            regkey.Close();
                        }
                    }

                    return obKeyVal;
                }
                catch
                {
                    // Any failure, including a null name, reads as a missing value.
                    return null;
                }
            }
            set
            {
                int iIndex;
                try
                {
                    iIndex = name.LastIndexOf(@"\");
                    // Writes go to HKCU only, creating the subkey when needed; a failure,
                    // including a null regkey, is swallowed silently.
                    regkey = CreateKey(name, true);
                    if (-1 != iIndex)
                    {
                        regkey.SetValue(name.Substring(iIndex + 1, name.Length - iIndex - 1), value);
                    }
                    else
                    {
                        regkey.SetValue(name, value);
                    }

                    regkey.Close();
                }
                catch
                {
                }
            }
        }

        #region Private Methods
        /// <summary>
        /// Create read/write subkey.
        /// </summary>
        /// <param name="strSubKey">Complete subkey tree to value.</param>
        /// <returns>Reference to an opened subkey at the Write level</returns>
        private RegistryKey CreateKey(string strSubKey, bool bWriteable)
        {
            int iIndex;
            try
            {
                // Find final subkey and ignore any preceeding directories.
                iIndex = strSubKey.LastIndexOf(@"\");

                // Trim of the KeyName.
                if (-1 != iIndex)
                {
                    // "A\B\Value" becomes subkey "A\B"; a bare "Value" maps to the root key
                    // itself.
                    strSubKey = strSubKey.Substring(0, iIndex);
                }
                else
                {
                    strSubKey = string.Empty;
                }

                RegistryKey rkReturn = Registry.CurrentUser.OpenSubKey(roottree + @"\" + strSubKey, bWriteable);

                // Only writable requests create a missing key; read requests return null so the
                // caller falls through to HKLM.
                if ((null == rkReturn) && (true == bWriteable))
                {
                    rkReturn = Registry.CurrentUser.CreateSubKey(roottree + @"\" + strSubKey);
                }

                return rkReturn;
            }
            catch
            {
                return null;
            }
        }

        private RegistryKey CreateKeyHKLM(string strSubKey)
        {
            int iIndex;
            try
            {
                // Find final subkey and ignore any preceeding directories.
                iIndex = strSubKey.LastIndexOf(@"\");

                // Trim of the KeyName.
                if (-1 != iIndex)
                {
                    strSubKey = strSubKey.Substring(0, iIndex);
                }
                else
                {
                    strSubKey = string.Empty;
                }

                // HKLM is opened read-only and never created.
                return Registry.LocalMachine.OpenSubKey(roottree + @"\" + strSubKey, false);
            }
            catch
            {
                return null;
            }
        }

        private RegistryKey CreateKeyHKCR(string strSubKey)
        {
            int iIndex;
            try
            {
                // Find final subkey and ignore any preceeding directories.
                iIndex = strSubKey.LastIndexOf(@"\");

                // Trim of the KeyName.
                if (-1 != iIndex)
                {
                    strSubKey = strSubKey.Substring(0, iIndex);
                }
                else
                {
                    strSubKey = string.Empty;
                }

                // Writable open, then create when missing, as in the HKCU path but without the
                // read-only case.
                RegistryKey rkReturn = Registry.ClassesRoot.OpenSubKey(roottree + @"\" + strSubKey, true);
                if (null == rkReturn)
                {
                    rkReturn = Registry.ClassesRoot.CreateSubKey(roottree + @"\" + strSubKey);
                }

                return rkReturn;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Delete the registry settings key
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            bool retval = false;
            try
            {
                // Removes the whole HKCU root tree including every subkey; HKLM values stay and
                // will be returned by later reads.
                regkey = Registry.CurrentUser;
                regkey.DeleteSubKeyTree(roottree);
                regkey.Close();
                retval = true;
            }
            catch
            {
                // either root tree is already deleted
                // or permissions issue trying to delete key.
            }
            return retval;
        }

        public bool DeleteValue(string name)
        {
            int iIndex;
            try
            {
                // Opening writable creates the subkey if missing, so deleting from a nonexistent
                // path still leaves an empty key behind before DeleteValue throws and false is
                // returned.
                regkey = CreateKey(name, true);
                iIndex = name.LastIndexOf(@"\");

                if (-1 != iIndex)
                {
                    // Only the value name after the last backslash is passed to DeleteValue.
                    name = name.Substring(iIndex + 1);
                }

                try
                {
                    regkey.DeleteValue(name);
                }
                finally
                {
                    regkey.Close();
                }
                return true;
            }
            catch { }
            return false;
        }
        #endregion
    }
}
