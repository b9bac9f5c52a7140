using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Lander;


namespace Daldevio.LanderApp
{
    /// <summary>
    /// Xml compatible Settings file
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class Settings
    {
        public bool Tombstoned;
        public bool AutoZoom = true;
        private bool _Online = true;
        private bool _Vibration = true;
        private bool _Music = true;
        public bool SoundFX = true;

        #region Xml Serialization
        /// <summary>
        /// Settings Xml filename.
        /// </summary>
        private static string _SettingsFilename = @"settings.xml";

        /// <summary>
        /// FileStore containing Settings.
        /// </summary>
        private static Geometry.StorageRequest<Settings> _SettingsData;

        /// <summary>
        /// Are we allowed access to the web?
        /// </summary>
        public bool Online { get { return _Online; } set { _Online = value; } }

        /// <summary>
        /// Is button vibration enabled?
        /// </summary>
        public bool Vibration { get { return _Vibration; } set { _Vibration = value; } }

        /// <summary>
        /// Is the music enabled?
        /// </summary>
        public bool Music { get { return _Music; } set { _Music = value; } }

        /// <summary>
        /// Save the Settings to disk.
        /// </summary>
        public void Save(bool tombstone)
        {
            Tombstoned = tombstone;
            _SettingsData.BeginSave(GameSession.Instance.GetScheduler(), this, _SettingsFilename);
        }

        /// <summary>
        /// Try to load the Settings from disk.
        /// Tries to load once. Returns true if successful, false otherwise.
        /// Settings should not be null afterwards.
        /// </summary>
        public static bool TryLoad(out Settings settings)
        {
            if (_SettingsData == null)
            {
                _SettingsData = new Geometry.StorageRequest<Settings>(GameSession.Instance.GetStorage(), GameSession.Instance.SaveDataFolder);
                _SettingsData.BeginLoad(GameSession.Instance.GetScheduler(), _SettingsFilename);
            }

            if (_SettingsData.LoadedEvent.WaitOne(0))
            {
                settings = _SettingsData.Data;
                if (settings == null)
                    settings = new Settings();
                return true;
            }
            settings = null;
            return false;
        }
        #endregion
    }
}
