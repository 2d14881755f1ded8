/*
 * One key of an on-screen Keyboard. It holds the key's action, its normal and shifted characters,
 * and its width in single-key units, and it builds its theme names from the owning keyboard's
 * theme. The keyboard calls MouseDown, which switches the key to the pressed theme. It then calls
 * MouseUp, which, only when the key is still pressed, calls the owner's handler for the key's
 * action and then returns the key to normal. Paint draws a rounded rectangle using the owner's
 * arc, frame, fill direction and font, with the character centred inside.
 */
using System.Drawing;

using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    public class Key : ThemedObject
    {
        /// <summary>
        /// Decides which Keyboard method MouseUp calls. Only Character passes the key itself to the
        /// owner.
        /// </summary>
        public enum Action { Character, Backspace, Clear, Shift, Alpha, Numeric, Paste };

        private Keyboard iOwner;

        private Action iKeyAction;
        private string iCharacter;
        private string iShiftCharacter;
        /// <summary>
        /// A multiplier applied to the single-key width, so 1.0 is a standard key.
        /// </summary>
        private double iKeyWidth;
        private bool iPressed;

        public Action KeyAction
        {
            get { return iKeyAction; }
            set { iKeyAction = value; }
        }

        public string Character
        {
            get { return iCharacter; }
            set { iCharacter = value; }
        }

        public string ShiftCharacter
        {
            get { return iShiftCharacter; }
            set { iShiftCharacter = value; }
        }

        public double KeyWidth
        {
            get { return iKeyWidth; }
            set { iKeyWidth = value; }
        }

        public bool Pressed
        {
            get
            {
                return iPressed;
            }
            set
            {
                iPressed = value;
                if (iPressed)
                {
                    // The name is rebuilt from the owner's current theme each time the state
                    // changes, so a keyboard theme change shows on the next press or release.
                    iTheme = iOwner.Theme + ".Key.Pressed";
                }
                else
                {
                    iTheme = iOwner.Theme + ".Key.Normal";
                }
            }
        }

        public Color FrameColour
        {
            get { return GetThemeColour("Border"); }
        }

        public Color TextColour
        {
            get { return GetThemeColour("Text"); }
        }

        public GradientColours BackgroundColours
        {
            get
            {
                Color colour1 = GetThemeColour("Background.Start");
                Color colour2 = GetThemeColour("Background.End");
                return new GradientColours(colour1, colour2);
            }
        }

        /// <summary>
        /// A default key types an empty character, has a width of 1 and starts unpressed.
        /// </summary>
        public Key(Keyboard owner)
        {
            iTheme = owner.Theme + ".Key.Normal";

            iOwner = owner;
            iKeyAction = Action.Character;
            iCharacter = string.Empty;
            iShiftCharacter = string.Empty;
            iKeyWidth = 1.0;
            iPressed = false;
        }

        public Key(Keyboard owner, Action keyAction, string character, string shiftCharacter, double keyWidth)
        {
            iTheme = owner.Theme + ".Key.Normal";

            iOwner = owner;
            iKeyAction = keyAction;
            iCharacter = character;
            iShiftCharacter = shiftCharacter;
            iKeyWidth = keyWidth;
            iPressed = false;
        }

        public void MouseDown()
        {
            Pressed = true;
        }

        public void MouseUp()
        {
            // A MouseUp with no preceding press, or after Pressed has been cleared, does nothing.
            if (iPressed)
            {
                switch (iKeyAction)
                {
                    case Action.Character:
                        iOwner.CharacterKeyPress(this);
                        break;
                    case Action.Backspace:
                        iOwner.BackspaceKeyPress();
                        break;
                    case Action.Clear:
                        iOwner.ClearKeyPress();
                        break;
                    case Action.Shift:
                        iOwner.ShiftKeyPress();
                        break;
                    case Action.Alpha:
                        iOwner.AlphaKeyPress();
                        break;
                    case Action.Numeric:
                        iOwner.NumericKeyPress();
                        break;
                    case Action.Paste:
                        iOwner.PasteKeyPress();
                        break;
                }

                // This is cleared only after the owner's handler runs, so during the handler the
                // key still reports itself as pressed.
                Pressed = false;
            }
        }

        public void Paint(Graphics graphics, int x, int y, Size singleKeySize, bool shift)
        {
            Rectangle rect = new Rectangle();
            rect.X = x;
            rect.Y = y;
            // The result is truncated to an int. For example, a single width of 40 and a KeyWidth
            // of 1.5 give 60.
            rect.Width = (int)(singleKeySize.Width * iKeyWidth);
            rect.Height = singleKeySize.Height;

            Painting.DrawRoundedRectangle(graphics,
                                     rect, iOwner.KeyArcSize, iOwner.KeyFrameSize, FrameColour,
                                     true, BackgroundColours, iOwner.KeyBkgFillDirection,
                                     false, Color.White);

            string text = iCharacter;
            if (shift)
            {
                // The shifted character is used as it is, so an empty shift character draws no
                // text while shift is active.
                text = iShiftCharacter;
            }

            RectangleF textRect = new RectangleF();
            textRect.X = rect.X;
            textRect.Y = rect.Y;
            textRect.Width = rect.Width;
            textRect.Height = rect.Height;
            // Single-line text with Shrink wrapping fitted to the whole key rectangle.
            Painting.DrawText(graphics, text, ref textRect, iOwner.KeyFont, TextColour,
                              Painting.Alignment.Centre, true, Painting.Wrapping.Shrink);
        }
    }
}
