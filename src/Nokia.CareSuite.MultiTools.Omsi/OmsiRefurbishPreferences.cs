using System;
using Nokia.CareSuite.Preferences;

namespace Nokia.CareSuite.MultiTools.Omsi
{
    /// <summary>
    /// Represents the refurbish related preferences.
    /// </summary>
    internal class OmsiRefurbishPreferences : IOmsiRefurbishPreferences
    {
        private readonly Nokia.CareSuite.Preferences.IPreferencesAccessor applicationPreferencesAccessor;

        /// <summary>
        /// Constructor for the OmsiRefurbishPreferences.
        /// </summary>
        /// <param name="preferences">An instance of Nokia.CareSuite.Preferences.IPreferences.</param>
        public OmsiRefurbishPreferences(Nokia.CareSuite.Preferences.IPreferences preferences)
        {
            if (preferences == null)
                throw new ArgumentNullException("preferences");

            // The accessor is fetched once. The properties below re-read their keys on every
            // access, so preference changes are seen without recreating this object.
            this.applicationPreferencesAccessor = preferences.GetApplicationPreferenceAccessor();
        }

        /// <summary>
        /// True if the refurbish log should be enabled.
        /// </summary>
        public bool LogEnabled { get { return this.applicationPreferencesAccessor.Read<bool>("EnableRefurbishLog"); } }

        /// <summary>
        /// Contains the log path where the refurbish logging can be done.
        /// </summary>
        public string LogPath { get { return this.applicationPreferencesAccessor.Read<string>("DiagnosticLogPath"); } }

        /// <summary>
        /// Contains the log file format for the refurbish logging.
        /// </summary>
        public string LogFormat { get { return this.applicationPreferencesAccessor.Read<string>("RefurbishLogFormat"); } }
    }
}
