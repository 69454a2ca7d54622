namespace GalraRix
{
    /// <summary>
    /// Class to house code and utilities for SDK license.
    /// </summary>
    /// <remarks>
    /// The License we used for Sample app is not valid for any other application. 
    /// It is for reference only.  Please obtain your own license.
    /// </remarks>
    /// <example>
    /// Assign the license code to the SemDevice before opening or connecting to SEM device.
    /// <code>
    ///   SDKLicense semLicense;
    /// 
    ///   semLicense.LicenseCode = @"[Enter your SEM Insight SDK license here]";
    ///   SemDevice.License = semLicense;
    ///   semPort = SemDevice.Connect();
    /// </code>
    /// </example>
    public sealed class SDKLicense
    {
        string licCode;
        string extCode;

        string devName;
        string appName;
        /// <summary>
        /// License code.  You can obtain a valid, non-expiring license for your application.
        /// </summary>
        public string LicenseCode
        {
            get { return licCode; }
            // Changing the licence code clears the cached extension code so it is derived again.
            set { licCode = value; extCode = null; }
        }

        internal string ExtensionCode
        {
            set { extCode = value; }
        }

        public bool ValidateExtension(string extensionCode)
        {

            // Constructing a SemDevice is what fills extCode through the internal ExtensionCode
            // setter; the instance itself is discarded.
            if (null == extCode)
                new SemDevice(); // set extension code via SDKLicense instance.
            if (null != extCode)
            {
                // Each extension name is matched as "[name[" inside extCode, so "[X[" must appear
                // literally; an empty name matches "[[" only.
                return extCode.Contains(@"[" + extensionCode + @"[");
            }
            return false;
        }


        public string DeveloperName
        {
            get { return devName; }
            // The developer name also invalidates the extension code, unlike ApplicationName.
            set { devName = value; extCode = null; }
        }

        public string ApplicationName
        {
            get { return appName; }
            set { appName = value; }
        }

    }
}
