using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Geometry
{
    /// <summary>
    /// Provides support for turning names into strings that can be used as file names.
    /// </summary>
    public static class FileNameSanitizer
    {
        #region Methods

        #region Static Methods

        private static HashSet<char> _invalidSystemNameCharacters;

        static FileNameSanitizer()
        {
            _invalidSystemNameCharacters = new HashSet<char>();
            _invalidSystemNameCharacters.Add(System.IO.Path.AltDirectorySeparatorChar);
            _invalidSystemNameCharacters.Add(System.IO.Path.DirectorySeparatorChar);
            _invalidSystemNameCharacters.Add(System.IO.Path.PathSeparator);
            _invalidSystemNameCharacters.Add(System.IO.Path.VolumeSeparatorChar);
            _invalidSystemNameCharacters.Add(':');
            _invalidSystemNameCharacters.Add('/');
            _invalidSystemNameCharacters.Add('\\');
            _invalidSystemNameCharacters.Add('<');
            _invalidSystemNameCharacters.Add('>');
            _invalidSystemNameCharacters.Add('|');
            _invalidSystemNameCharacters.Add('\'');
            _invalidSystemNameCharacters.Add('\"');
            _invalidSystemNameCharacters.Add('?');
            _invalidSystemNameCharacters.Add('*');
        }

        /// <summary>
        /// Gets a name that does not contain characters that are not
        /// allowed in file names.
        /// </summary>
        /// <param name="systemName">Name to format.</param>
        /// <returns>Formatted name, or null if the name is null or empty after trimming.</returns>
        public static string SanitizeFileName(string systemName)
        {
            if (systemName != null)
                systemName = systemName.Trim();

            if (systemName == null || systemName.Length == 0) return null;

            StringBuilder returnValue = new StringBuilder(systemName.Length);
            for (int i = 0; i < systemName.Length; i++)
            {
                char character = systemName[i];
                if (character < 32 || character > 126 || _invalidSystemNameCharacters.Contains(character))
                {
                    // This character can't be used in a filename.  Substitute a
                    // hyphen.
                    character = '-';
                }

                returnValue.Append(character);
            }

            return returnValue.ToString();
        }

        #endregion

        #endregion
    }
}
