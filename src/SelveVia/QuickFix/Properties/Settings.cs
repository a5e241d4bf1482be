using System.Configuration;

namespace SelveVia.QuickFix.Properties
{
    /// <summary>
    /// The user's settings, kept between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings m_defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return m_defaultInstance; }
        }

        /// <summary>
        /// Copy each file to "name (original).ext" before it is scrubbed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SaveOriginalFile
        {
            get { return (bool)this["SaveOriginalFile"]; }
            set { this["SaveOriginalFile"] = value; }
        }
    }
}
