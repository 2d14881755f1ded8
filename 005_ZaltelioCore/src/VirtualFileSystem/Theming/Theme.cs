/*
 * Base class for themes. The constructor reads a text file named after the theme from the themes
 * directory and offers every line to three parsers: one for colours, one for image paths and one
 * for inheritance rules. Lookups by dotted name try the name as given. When nothing matches, they
 * rewrite the name through the inheritance rules and try again, falling back to white or an empty
 * path. Theme.Current holds the active theme, and FromThemeId builds one from an identifier.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Zaltelio.VirtualFileSystem;
using Zaltelio.Devices;
using Zaltelio.OperatingSystems;

namespace Zaltelio.UI.Theming
{
    public abstract class Theme
    {
        #region Nested members

        public enum ThemeIdentifier
        {
            DefaultDay,
            DefaultNight
        }

        #endregion Nested members

        #region Static members

        public static Theme Current;

        #endregion Static members

        #region Private member data

        private ColourCollection iColours;
        private ImageCollection iImagePaths;
        private InheritanceHierarchy iInheritanceHierarchy;
        private bool iNightMap;
        private ThemeIdentifier iThemeId;

        #endregion Private member data

        #region Public properties

        public bool NightMap
        {
            get { return iNightMap; }
            set { iNightMap = value; }
        }

        public ThemeIdentifier ThemeId
        {
            get { return iThemeId; }
            set { iThemeId = value; }
        }
        #endregion Public properties

        #region Construction

        static Theme()
        {
        }

        /// <summary>
        /// LoadTheme runs here, before any derived constructor body, so subclasses set NightMap and
        /// ThemeId after the file is already loaded.
        /// </summary>
        public Theme(string themeName)
        {
            iColours = new ColourCollection();
            iImagePaths = new ImageCollection();
            iInheritanceHierarchy = new InheritanceHierarchy();

            iNightMap = false;
            iThemeId = ThemeIdentifier.DefaultDay;

            LoadTheme(themeName);
        }

        #endregion Construction

        #region Public methods

        /// <summary>
        /// Unknown identifiers fall back to a new day theme; each call creates and loads a new
        /// theme.
        /// </summary>
        public static Theme FromThemeId(ThemeIdentifier aThemeId)
        {
            switch (aThemeId)
            {
                case ThemeIdentifier.DefaultDay:
                    return new DefaultDayTheme();

                case ThemeIdentifier.DefaultNight:
                    return new DefaultNightTheme();
            }

            return new DefaultDayTheme();
        }

        /// <summary>
        /// Tries the name, then each rewritten form from GetInheritanceThemeItem, until one is
        /// found or no rule applies; a missing colour gives white.
        /// </summary>
        public Color GetColour(string colourName)
        {
            Color colour = Color.White;

            do
            {
                if (iColours.GetColour(colourName, out colour))
                {
                    return colour;
                }
            }
            while (GetInheritanceThemeItem(ref colourName));

            return Color.White;
        }

        public string GetImagePath(string imageName)
        {
            string iImageName = string.Empty;

            do
            {
                if (iImagePaths.GetImagePath(imageName, out iImageName))
                {
                    return iImageName;
                }
            }
            while (GetInheritanceThemeItem(ref imageName));

            return string.Empty;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Rewrites themeItem by its longest dotted prefix that has an inheritance rule, and
        /// returns whether a rule applied. For "Button.Ok.Text" it tries "Button.Ok.Text", then
        /// "Button.Ok", then "Button". If "Button.Ok" has a rule mapping it to "Button", that
        /// prefix is replaced and the result is "Button.Text".
        /// </summary>
        private bool GetInheritanceThemeItem(ref string themeItem)
        {
            string[] parts = themeItem.Split('.');

            for (int i = parts.Length; i > 0; --i)
            {
                string search = string.Empty;

                for (int j = 0; j < i; ++j)
                {
                    if (j != 0)
                    {
                        search += ".";
                    }

                    search += parts[j];
                }

                if (iInheritanceHierarchy.ContainsInheritance(search))
                {
                    // search is built from the leading parts, so it is found at the start of
                    // themeItem.
                    int index = themeItem.IndexOf(search);
                    if (index != -1)
                    {
                        themeItem = themeItem.Remove(index, search.Length);
                        themeItem = themeItem.Insert(index, iInheritanceHierarchy[search]);

                        return true;
                    }
                }
            }

            return false;
        }

        private void LoadTheme(string themeName)
        {
            string themesDirectory = FileSystem.Current.ThemesDirectory;
            string themeFile = System.IO.Path.Combine(themesDirectory, themeName + ".txt");

            // Load the file for parsing
            using(System.IO.StreamReader sr = OpSystem.Current.GetStreamReader(themeFile))
            {
                // A null reader leaves all three collections empty, so every lookup falls back to
                // its default.
                if (sr != null)
                {
                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {
                        // Try to load the line as various possible items
                        iColours.ParseLine(line);
                        iImagePaths.ParseLine(line);
                        iInheritanceHierarchy.ParseLine(line);
                    }
                }
            }
        }

        #endregion Private methods
    }
}
