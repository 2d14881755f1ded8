/*
 * Holds named colours parsed from theme lines of the form name = RGB(r, g, b), for Theme to look
 * up. ParseLine accepts or rejects one line at a time and adds each accepted colour under its
 * name. The indexer returns white for a missing name, and GetColour reports whether the name was
 * found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zaltelio.UI.Theming
{
    public class ColourCollection
    {
        #region Constants

        private const string Parser_RgbStart = "RGB(";
        private const string Parser_RgbEnd = ")";
        private const int Parser_RgbColourCount = 3;

        #endregion Constants

        #region Private member data

        private Dictionary<string, Color> iColours;

        #endregion Private member data

        #region Public properties

        /// <summary>
        /// A missing name gives white rather than throwing.
        /// </summary>
        public Color this[string colour]
        {
            get
            {
                Color c = Color.White;

                if (!iColours.TryGetValue(colour, out c))
                {
                    c = Color.White;
                }

                return c;
            }
        }

        #endregion Public properties

        #region Construction

        public ColourCollection()
        {
            iColours = new Dictionary<string, Color>();
        }

        #endregion Construction

        #region Public methods

        /// <summary>
        /// Duplicate names keep the first colour added.
        /// </summary>
        public void Add(string colourName, Color colour)
        {
            if (!ContainsColour(colourName))
            {
                iColours.Add(colourName, colour);
            }
        }

        public bool GetColour(string colourName, out Color colour)
        {
            if (iColours.TryGetValue(colourName, out colour))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tabs are removed everywhere but spaces only in the value, so a name keeps any spaces
        /// around it: "Text = RGB(0, 128, 255)" is stored as "Text " with colour 0, 128, 255. A
        /// line is rejected if it has no '=' or more than one, if its value does not start with
        /// "RGB(", if it does not hold exactly three parts, or if any part is outside 0 to 255. A
        /// part that is not an integer makes int.Parse throw FormatException.
        /// </summary>
        public bool ParseLine(string line)
        {
            line = line.Replace("\t", "");

            string[] parts = line.Split('=');

            if (parts.Length == 2)
            {
                string item = parts[0];
                string value = parts[1].Replace(" ", "");

                if (item.Length > 0 && IsColourLine(value))
                {
                    // Both markers are removed wherever they appear, leaving only the
                    // comma-separated numbers.
                    value = value.Replace(Parser_RgbStart, string.Empty);
                    value = value.Replace(Parser_RgbEnd, string.Empty);

                    string[] rgb = value.Split(',');

                    if (rgb.Length == Parser_RgbColourCount)
                    {
                        int r = int.Parse(rgb[0]);
                        int g = int.Parse(rgb[1]);
                        int b = int.Parse(rgb[2]);

                        if ((r >= 0 && r <= 255) && (g >= 0 && g <= 255) && (b >= 0 && b <= 255))
                        {
                            Color colour = Color.FromArgb(r, g, b);

                            Add(item, colour);

                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion Public methods

        #region Private methods

        bool ContainsColour(string colourName)
        {
            return iColours.ContainsKey(colourName);
        }

        private bool IsColourLine(string value)
        {
            return value.StartsWith(Parser_RgbStart);
        }

        #endregion Private methods
    }
}
