/*
 * Implements an on-screen keyboard control that builds a list of keys for a chosen layout, lays
 * them out in rows, draws them, and turns pointer clicks and physical key presses into character,
 * backspace and clear events. The Layout property and the Alpha, Numeric and Shift key handlers
 * change the shared state (current layout, key list, shift flag), and CreateKeyboard rebuilds the
 * key list from the current layout. OnPaint, GetKey and DepressAllKeys each walk the same key list
 * with the same row-wrapping rule, so each key is drawn, hit-tested and released at the same
 * rectangle. Pointer input runs through GetKey: a mouse-down marks and redraws a key, and a
 * mouse-up releases it, then clears every pressed key. Subscribers attach through three events
 * whose add and remove accessors update the handler fields with a compare-and-swap loop.
 */
using System;

using System.Collections.Generic;
using System.Drawing ;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A virtual on-screen keyboard control.
    /// </summary>
    public class Keyboard : Control
    {
        /// <summary>
        /// Contains the click event to enable code to be executed when a key is pressed.
        /// </summary>
        /// <param name="character">The character code of the key pressed.</param>
        public delegate void OnCharacterPressedDelegate(string character);
        /// <summary>
        /// Contains the click event to enable code to be executed when the backspace key is pressed.
        /// </summary>
        public delegate void OnBackspacePressedDelegate();
        /// <summary>
        /// Contains the click event to enable code to be executed when the clear key is pressed.
        /// </summary>
        public delegate void OnClearPressedDelegate();

        /// <summary>
        /// The available virtual keyboard layouts.
        /// </summary>
        public enum KeyLayout
        {
            /// <summary>
            /// No keyboard layout.
            /// </summary>
            None,
            /// <summary>
            /// Qwerty layout.
            /// </summary>
            Qwerty,
            /// <summary>
            /// Azerty layout.
            /// </summary>
            Azerty,
            /// <summary>
            /// ABC layout.
            /// </summary>
            Abc,
            /// <summary>
            /// Numeric layout.
            /// </summary>
            Numeric,
            /// <summary>
            /// Cyrilic layout.
            /// </summary>
            Cyrillic,
            /// <summary>
            /// Alpha numeric layout. Only for single line data entry.
            /// </summary>
            AlphaNumeric,
            /// <summary>
            /// An alias with the same underlying value as AlphaNumeric, so CreateKeyboard's
            /// AlphaNumeric case also builds this layout.
            /// </summary>
            CapTextAndNumeric = AlphaNumeric
        }

        /// <summary>
        /// Handler chain behind CharacterPressed; null while nobody is subscribed, which is why
        /// each raise checks it first.
        /// </summary>
        private OnCharacterPressedDelegate iCharacterPressed ;
        private OnBackspacePressedDelegate iBackspacePressed ;
        private OnClearPressedDelegate iClearPressed ;
        /// <summary>
        /// The text layout chosen through Layout; AlphaKeyPress switches back to it after the
        /// numeric pad has been shown.
        /// </summary>
        private KeyLayout iAlphaLayout;
        /// <summary>
        /// The layout whose keys are currently in iKeys; this is either iAlphaLayout or Numeric.
        /// </summary>
        private KeyLayout iCurrentLayout;
        /// <summary>
        /// Keys in reading order; the layout walk puts them left to right and starts a new row when
        /// the next key would pass the control's width, so the list order alone decides where each
        /// key sits.
        /// </summary>
        private List<Key> iKeys;
        /// <summary>
        /// Number of unit-width keys per row; the control width divided by this gives the width of
        /// a key whose KeyWidth is 1.
        /// </summary>
        private int iKeysAcross;
        /// <summary>
        /// Number of rows; the control height divided by this gives every key's height.
        /// </summary>
        private int iKeysDown;
        /// <summary>
        /// Shift state shared by painting and CharacterKeyPress; rebuilding the layout does not
        /// reset it, so it carries over when the layout changes.
        /// </summary>
        private bool iShifted;
        
        private int iKeyArcSize;
        private int iKeyFrameSize;
        private FillDirection iKeyBkgFillDirection;
        private Font iKeyFont;

      
        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        public Keyboard()
            : base()
        {
            // Starts with no layout, so iKeys stays empty and the zero across and down counts make
            // GetSingleKeySize return an empty size until Layout is set.
            iTheme = "Keyboard";
            iAlphaLayout = KeyLayout.None;
            iCurrentLayout = KeyLayout.None;
            iKeys = new List<Key>();
            iKeysAcross = 0;
            iKeysDown = 0;
            iShifted = false;
            iKeyArcSize = 0;
            iKeyFrameSize = 0;
            iKeyBkgFillDirection = FillDirection.TopToBottom;
            iKeyFont = FontFactory.DefaultFont;
        }

        /// <summary>
        /// Fires when any character key is pressed.
        /// </summary>
        public event OnCharacterPressedDelegate CharacterPressed
        {
            // Lock-free subscribe: it reads the current chain, builds a combined chain, and stores
            // it only if the field still holds what was read. If another thread changed the field
            // in between, CompareExchange returns that newer value and the loop retries, so a
            // concurrent add or remove is not lost.
            add
            {
                OnCharacterPressedDelegate lDelegate;
                OnCharacterPressedDelegate lDelegate2 = iCharacterPressed;
                do
                {
                    lDelegate = lDelegate2;
                    OnCharacterPressedDelegate lDelegate3 = (OnCharacterPressedDelegate)Delegate.Combine(lDelegate, value);
                    lDelegate2 = System.Threading.Interlocked.CompareExchange(ref iCharacterPressed, lDelegate3, lDelegate);
                } while (lDelegate2 != lDelegate);
            }
            // Same compare-and-swap retry as add, using Delegate.Remove; removing a handler that
            // is not in the chain leaves the chain as it was.
            remove
            {
                OnCharacterPressedDelegate lDelegate;
                OnCharacterPressedDelegate lDelegate2 = iCharacterPressed;
                do
                {
                    lDelegate = lDelegate2;
                    OnCharacterPressedDelegate lDelegate3 = (OnCharacterPressedDelegate)Delegate.Remove(lDelegate, value);
                    lDelegate2 = System.Threading.Interlocked.CompareExchange(ref iCharacterPressed, lDelegate3, lDelegate);
                } while(lDelegate2 != lDelegate);
            }
        }

        

        /// <summary>
        /// Fires when the backspace key is pressed.
        /// </summary>
        public event OnBackspacePressedDelegate BackspacePressed
        {
            // Same compare-and-swap subscription loop as CharacterPressed, applied to the
            // backspace handler chain.
            add
            {
                OnBackspacePressedDelegate lDelegate;
                OnBackspacePressedDelegate lDelegate2 = iBackspacePressed;
                do
                {
                    lDelegate = lDelegate2;
                    OnBackspacePressedDelegate lDelegate3 = (OnBackspacePressedDelegate)Delegate.Combine(lDelegate, value);
                    lDelegate2 = System.Threading.Interlocked.CompareExchange(ref iBackspacePressed, lDelegate3, lDelegate);
                } while (lDelegate2 != lDelegate);
            }
            // Retrying unsubscribe for the backspace chain; the loop ends only when the swap
            // replaced the exact chain that was read.
            remove
            {
                OnBackspacePressedDelegate lDelegate;
                OnBackspacePressedDelegate lDelegate2 = iBackspacePressed;
                do
                {
                    lDelegate = lDelegate2;
                    OnBackspacePressedDelegate lDelegate3 = (OnBackspacePressedDelegate)Delegate.Remove(lDelegate, value);
                    lDelegate2 = System.Threading.Interlocked.CompareExchange(ref iBackspacePressed, lDelegate3, lDelegate);
                } while (lDelegate2 != lDelegate);
            }
        }
   

        /// <summary>
        /// Fires when the delete all key is pressed.
        /// </summary>
        public event OnClearPressedDelegate ClearPressed
        {
            // Same compare-and-swap subscription loop, applied to the clear handler chain.
            add
            {
                OnClearPressedDelegate lDelegate;
                OnClearPressedDelegate lDelegate2 = iClearPressed;
                do
                {
                    lDelegate = lDelegate2;
                    OnClearPressedDelegate lDelegate3 = (OnClearPressedDelegate)Delegate.Combine(lDelegate, value);
                    lDelegate2 = System.Threading.Interlocked.CompareExchange(ref iClearPressed, lDelegate3, lDelegate);
                } while (lDelegate2 != lDelegate);
            }
            // Retrying unsubscribe for the clear chain, mirroring the other two remove accessors.
            remove
            {
                OnClearPressedDelegate lDelegate;
                OnClearPressedDelegate lDelegate2 = iClearPressed;
                do
                {
                    lDelegate = lDelegate2;
                    OnClearPressedDelegate lDelegate3 = (OnClearPressedDelegate)Delegate.Remove(lDelegate, value);
                    lDelegate2 = System.Threading.Interlocked.CompareExchange(ref iClearPressed, lDelegate3, lDelegate);
                } while (lDelegate2 != lDelegate);
            }
        }
      
        /// <summary>
        /// Gets or sets the alpha keyboard layout to use.
        /// </summary>
        public KeyLayout Layout
        {
            get { return iAlphaLayout; }
            // Setting a layout also makes it the current one, so any numeric pad being shown is
            // replaced at once; Qwerty, AlphaNumeric and Cyrillic rebuild the keys, and layouts
            // CreateKeyboard has no case for keep the previous key list.
            set
            {
                iAlphaLayout = value;
                iCurrentLayout = value;
                CreateKeyboard();
            }
        }

        /// <summary>
        /// Gets and sets the curve size of the corners of keys.
        /// </summary>
        public int KeyArcSize
        {
            get { return iKeyArcSize; }
            set {iKeyArcSize = value;}
        }

        /// <summary>
        /// Gets and sets the frame size of keys;
        /// </summary>
        public int KeyFrameSize
        {
            get { return iKeyFrameSize; }
            set { iKeyFrameSize = value; }
        }

        /// <summary>
        /// Gets or sets a value for the keys background type.
        /// </summary>
        public FillDirection KeyBkgFillDirection
        {
            get { return iKeyBkgFillDirection; }
            set { iKeyBkgFillDirection = value; }
        }

        /// <summary>
        /// Gets or sets a font for the keys.
        /// </summary>
        public Font KeyFont
        {
            get { return iKeyFont; }
            set { iKeyFont = value; }
        }

        #region Key Press Handlers

        /// <summary>
        /// Treats the passed key as a character key.
        /// </summary>
        /// <param name="key">The pressed key.</param>
        public void CharacterKeyPress(Key key)
        {
            // With no subscriber nothing is sent, not even the unshifted character.
            if (iCharacterPressed != null)
            {
                string chcode = key.Character;

                // Shift picks the second label of the key, for example "Q" instead of "q", or "@"
                // instead of "'" on the Qwerty layout; the shift flag stays set afterwards.
                if (iShifted)
                {
                    chcode = key.ShiftCharacter;
                }

                iCharacterPressed(chcode);
            }
        }

        

        /// <summary>
        /// Treats the backspace key as a character key.
        /// </summary>
        public void BackspaceKeyPress()
        {
            // Raises BackspacePressed only when a handler is attached; otherwise the press does
            // nothing.
            if (iBackspacePressed != null)
            {
                iBackspacePressed();
            }
        }

        /// <summary>
        /// Treats the clear key as a character key.
        /// </summary>
        public void ClearKeyPress()
        {
            // Raises ClearPressed only when a handler is attached; no key in the shown layouts is
            // created with a clear action.
            if (iClearPressed != null)
            {
                iClearPressed();
            }
        }

        /// <summary>
        /// Handles the paste key when pressed.
        /// </summary>
        public void PasteKeyPress()
        {
            if (iCharacterPressed != null)
            {
                // Clipboard text is fetched only when someone listens for characters, because
                // pasted text is delivered one character at a time through CharacterPressed.
                string lText = Zaltelio.OperatingSystems.OpSystem.Current.GetClipboardText();

                char[] lCharArray = lText.ToCharArray();

                // Each pasted character is checked against both labels of every key in the current
                // layout. A character with no matching key is dropped, for example a digit pasted
                // while the Qwerty layout is shown. A character that appears on more than one key
                // is sent once for each matching key.
                foreach (char lCh in lCharArray)
                {
                    string lCharVal = lCh.ToString();

                    foreach (Key lKey in iKeys)
                    {
                        if ((lKey.Character == lCharVal) || (lKey.ShiftCharacter == lCharVal))
                        {
                            iCharacterPressed(lCharVal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Treats the shift key as a character key.
        /// </summary>
        public void ShiftKeyPress()
        {
            // The whole control is invalidated because every key may show a different label once
            // the shift state changes.
            iShifted = !iShifted;
            Invalidate();
        }

        /// <summary>
        /// Treats the alpha key as a character key.
        /// </summary>
        public void AlphaKeyPress()
        {
            // Returns from the numeric pad to the layout chosen through Layout, then redraws the
            // whole control because the key grid has changed.
            iCurrentLayout = iAlphaLayout;
            CreateKeyboard();
            Invalidate();
        }

        /// <summary>
        /// Treats the numeric key as a character key.
        /// </summary>
        public void NumericKeyPress()
        {
            // Switches to the numeric pad while keeping iAlphaLayout, so a later AlphaKeyPress can
            // restore the text layout.
            iCurrentLayout = KeyLayout.Numeric;
            CreateKeyboard();
            Invalidate();
        }
       
        #endregion

        #region Helper Methods
        /// <summary>
        /// Replaces iKeys and the grid counts for iCurrentLayout. None, Azerty and Abc reach the
        /// default branch and leave the previous keys and counts unchanged.
        /// </summary>
        private void CreateKeyboard()
        {
            switch (iCurrentLayout)
            {
                case KeyLayout.Qwerty:
                    CreateKeyboardQwerty();
                    break;
                case KeyLayout.AlphaNumeric:
                    CreateKeyboardAlphaNumeric();
                    break;
                case KeyLayout.Cyrillic:
                    CreateKeyboardCyrillic();
                    break;
                case KeyLayout.Numeric:
                    CreateKeyboardNumeric();
                    break;
                default:
                    break;
            }
        }

        private void GetKeyPosition(int pos, ref int row, ref int col)
        {
            if (pos > 0)
            {
                row = pos / iKeysAcross;
                col = pos % iKeysAcross;
            }
            else
            {
                row = 0;
                col = 0;
            }
        }

        /// <summary>
        /// Integer division gives the unit key size and drops the remainder: a control 305 pixels
        /// wide with 10 keys across gives 30-pixel keys, leaving 5 pixels with no key. Returns an
        /// empty size when no grid is set, which also avoids dividing by zero.
        /// </summary>
        private Size GetSingleKeySize()
        {
            Size lSize  = new Size(0,0);

            if ((iKeysAcross > 0) && (iKeysDown > 0))
            {
                lSize.Width = Width / iKeysAcross;
                lSize.Height = Height / iKeysDown;
            }

            return lSize;
        }

        /// <summary>
        /// Repeats the layout walk used by OnPaint so that each released key's rectangle matches
        /// where it was drawn; only keys that were pressed are cleared and redrawn, which keeps the
        /// redraw area small.
        /// </summary>
        private void DepressAllKeys()
        {
            Size lSingleKeySize = GetSingleKeySize();

            int lNextX = 0;
            int lNextY = 0;
            int lRow = 0;

            for (int j = 0; j < iKeys.Count; j++)
            {
                Key lKey = iKeys[j];

                if (lKey != null)
                {
                    // A key's width scales the unit width by its KeyWidth and is truncated to
                    // whole pixels; for example a 30-pixel unit and KeyWidth 1.5 give 45.
                    int lThisWidth = (int)(lSingleKeySize.Width * lKey.KeyWidth);

                    // don't allow them to go off the side of the screen
                    if ((lNextX + lThisWidth) > Width)
                    {
                        // The strict greater-than lets a row fill the width exactly: ten 30-pixel
                        // keys in a 300-pixel control stay on one row, and the eleventh key starts
                        // the next row.
                        lRow++;
                        lNextX = 0;
                    }

                    lNextY = (lRow * lSingleKeySize.Height);

                    if (lKey.Pressed == true)
                    {
                        lKey.Pressed = false;
                        Rectangle lRegion = new Rectangle();

                        lRegion.X = lNextX;
                        lRegion.Y = lNextY;
                        lRegion.Width = lThisWidth;
                        lRegion.Height = lSingleKeySize.Height;

                        InvalidateRect(lRegion);
                    }
                    
                    lNextX = lNextX + lThisWidth;
                }
            }
        }

        /// <summary>
        /// Hit-test that walks the keys in the same order and with the same wrapping as OnPaint. It
        /// returns the first key whose rectangle contains the point and fills keyRect with that
        /// rectangle. It returns null, leaving keyRect unchanged, when the point falls outside
        /// every key, such as in the remainder pixels left by GetSingleKeySize.
        /// </summary>
        private Key GetKey(int x, int y, ref Rectangle keyRect)
        {
            Size lSingleKeySize = GetSingleKeySize();

            int lNextX = 0;
            int lNextY = 0;
            int lRow = 0;

            for (int j = 0; j < iKeys.Count; j++)
            {
                Key lKey = iKeys[j];

                if (lKey != null)
                {
                    int lThisWidth = (int)(lSingleKeySize.Width * lKey.KeyWidth);

                    // don't allow them to go off the side of the screen
                    if ((lNextX + lThisWidth) > Width)
                    {
                        lRow++;
                        lNextX = 0;
                    }

                    lNextY = (lRow * lSingleKeySize.Height);

                    // Bounds are half-open, so a point on the shared edge between two keys belongs
                    // to the right or lower key, never both.
                    if (((x >= lNextX) && (x < (lNextX + lThisWidth))) &&
                        ((y >= lNextY) && (y < (lNextY + lSingleKeySize.Height))))
                    {
                        keyRect.X = lNextX;
                        keyRect.Y = lNextY;
                        keyRect.Width = lThisWidth;
                        keyRect.Height = lSingleKeySize.Height;
                        return lKey;
                    }
                    else
                    {
                        lNextX = lNextX + lThisWidth;
                    }
                }
            }

            return null;
        }

        #endregion
        #region overrides

        /// <summary>
        /// Listen out for on key pressed events
        /// </summary>
        /// <param name="aKey">The key that was pressed.</param>
        public override bool OnKeyPressed(char aKey)
        {
            // Character code 8 is the ASCII backspace; it is reported as handled even when no
            // backspace handler is attached.
            if (aKey == (char)8)
            {
                BackspaceKeyPress();
                return true;
            }
            else
            {
                // Other control characters, such as Enter or Tab, fall through and return false so
                // they are left for other handling.
                if (!char.IsControl(aKey))
                {
                    string chcode = aKey.ToString();

                    if ((iCharacterPressed != null) && (chcode.Length > 0))
                    {
                        // Returning true only when a handler received the character lets unhandled
                        // input continue elsewhere.
                        iCharacterPressed(chcode);
                        return true;
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Handles mouse down events.
        /// </summary>
        /// <param name="x">The x coordinates.</param>
        /// <param name="y">The y coordinates.</param>
        protected override void OnLeftMouseDown(int x, int y)
        {
            // The base handler runs first, then the key under the pointer is looked up; a press
            // outside every key plays no sound and changes nothing.
            base.OnLeftMouseDown(x, y);

            Rectangle lRegion = new Rectangle() ;
            Key lKey = GetKey(x, y, ref lRegion);

            if (lKey != null)
            {
                PlayClickSound();

                lKey.MouseDown();
                // Only the pressed key's rectangle is redrawn so that it can show its pressed
                // state.
                InvalidateRect(lRegion);
            }
        }

        /// <summary>
        /// Handles the mouse up event.
        /// </summary>
        /// <param name="x">The x coordinates.</param>
        /// <param name="y">The y coordinates.</param>
        protected override void OnLeftMouseUp(int x, int y)
        {
            // The base mouse-up runs before the key handling below.
            base.OnLeftMouseUp(x, y);

            Rectangle lRegion = new Rectangle();
            Key lKey = GetKey(x, y, ref lRegion);

            // Only a key still marked pressed receives MouseUp. This must run before
            // DepressAllKeys, which clears every Pressed flag and would otherwise stop the release
            // from reaching the key.
            if ((lKey != null) && (lKey.Pressed == true))
            {
                lKey.MouseUp();
                InvalidateRect(lRegion);
            }
            
            // Clears keys left pressed when the pointer was released somewhere else, for example
            // after dragging off the key that was pressed.
            DepressAllKeys();
        }

        /// <summary>
        /// Handles the paint event.
        /// </summary>
        /// <param name="graphics">The graphics object to paint on.</param>
        /// <param name="x">The x coordinates to start paint from.</param>
        /// <param name="y">The y coordinates to start paint from.</param>
        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            // Keys are positioned relative to the control and then offset by x and y; only keys
            // overlapping the update area are painted, and each receives the shift flag so it can
            // choose which label to draw.
            Size lSingleKeySize = GetSingleKeySize();

            int lNextX = 0;
            int lNextY = 0;
            int lRow = 0;

            for (int j = 0; j < iKeys.Count; j++)
            {
                Key lKey = iKeys[j];

                if (lKey != null)
                {
                    int lThisWidth = (int)(lSingleKeySize.Width * lKey.KeyWidth);

                    // don't allow them to go off the side of the screen
                    if ((lNextX + lThisWidth) > Width)
                    {
                        lRow++;
                        lNextX = 0;
                    }

                    lNextY = (lRow * lSingleKeySize.Height);

                    if (IsInUpdateArea(x + lNextX, y + lNextY, lThisWidth, lSingleKeySize.Height))
                    {
                        lKey.Paint(graphics, x + lNextX, y + lNextY, lSingleKeySize, iShifted);
                    }
                    lNextX = lNextX + lThisWidth;
                }
            }
        }

        /// <summary>
        /// Triggers a keyboard rebuild on change of locale taking into account available layouts
        /// </summary>
        protected override void OnLocaleChanged()
        {
            // Lets the base control react to the locale change first, then rebuilds the keys for
            // the locale's layout.
            base.OnLocaleChanged();
            // Goes through the Layout setter, so the numeric pad is replaced by the locale's text
            // layout and the keys are rebuilt.
            Layout = Zaltelio.Locales.Locale.Current.KeyboardLayout;
        }

        #endregion

        #region keyboard creation
        /// <summary>
        /// A 10-by-4 grid with three full rows of ten unit keys, then z to m (7 units) plus
        /// backspace and paste at 1.5 each, making exactly 10 units. It has no shift, numeric or
        /// space key.
        /// </summary>
        private void CreateKeyboardAlphaNumeric()
        {
            // The paste key's label comes from the current locale's translations and is used for
            // both the normal and shifted label.
            string pasteTranslation = Locales.Locale.Current.Translations["Clipboard.Paste"];

            iKeys.Clear();
            iKeysAcross = 10;
            iKeysDown = 4;
            
            iKeys.Add(new Key(this, Key.Action.Character, "1", "1", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "2", "2", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "3", "3", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "4", "4", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "5", "5", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "6", "6", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "7", "7", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "8", "8", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "9", "9", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "0", "0", 1));

            iKeys.Add(new Key(this, Key.Action.Character, "q", "Q", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "w", "W", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "e", "E", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "r", "R", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "t", "T", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "y", "Y", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "u", "U", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "i", "I", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "o", "O", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "p", "P", 1));

            iKeys.Add(new Key(this, Key.Action.Character, "a", "A", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "s", "S", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "d", "D", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "f", "F", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "g", "G", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "h", "H", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "j", "J", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "k", "K", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "l", "L", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "-", "-", 1));

            iKeys.Add(new Key(this, Key.Action.Character, "z", "Z", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "x", "X", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "c", "C", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "v", "V", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "b", "B", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "n", "N", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "m", "M", 1));
            // Backspace and paste share the last 3 units of the bottom row, half each.
            iKeys.Add(new Key(this, Key.Action.Backspace, "<", "<", 1.5d));
            iKeys.Add(new Key(this, Key.Action.Paste, pasteTranslation, pasteTranslation, 1.5d));

        }

        /// <summary>
        /// A 12-by-4 grid: 36 single-unit letter and symbol keys fill three rows of twelve, and the
        /// bottom row adds Shft and 123 (2 units each), a 6-unit space bar and a 2-unit backspace,
        /// making exactly 12 units.
        /// </summary>
        private void CreateKeyboardCyrillic()
        {
            iKeys.Clear();
            iKeysAcross = 12;
            iKeysDown = 4;

            // Derived from the grid width so the bottom row adds up to one row: 12 / 2 = 6 units
            // for space and 12 / 6 = 2 units for each control key.
            double normalKeyWidth = iKeysAcross / 2d;
            double controlKeyWidth = iKeysAcross / 6d;

            iKeys.Add(new Key(this, Key.Action.Character, "й", "Й", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ц", "Ц", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "у", "У", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "к", "К", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "е", "Е", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "н", "Н", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "г", "Г", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ш", "Ш", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "щ", "Щ", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "з", "З", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "х", "Х", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ъ", "Ъ", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ф", "Ф", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ы", "Ы", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "в", "В", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "а", "А", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "п", "П", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "р", "Р", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "о", "О", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "л", "Л", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "д", "Д", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ж", "Ж", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "э", "Э", 1));
            // Unlike the letter keys, this key and the ".", "-" keys below have a different symbol
            // as their shifted label.
            iKeys.Add(new Key(this, Key.Action.Character, "\\", "/", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "я", "Я", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ч", "Ч", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "с", "С", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "м", "М", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "и", "И", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "т", "Т", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ь", "Ь", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "б", "Б", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ю", "Ю", 1));
            iKeys.Add(new Key(this, Key.Action.Character, ".", ",", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "-", "+", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "ё", "Ё", 1));
            iKeys.Add(new Key(this, Key.Action.Shift, "Shft", "Shft", controlKeyWidth));
            // Lets the user switch to the numeric pad; AlphaKeyPress brings back this layout
            // afterwards.
            iKeys.Add(new Key(this, Key.Action.Numeric, "123", "123", controlKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, " ", " ", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Backspace, "<", "<", controlKeyWidth));
        }

        /// <summary>
        /// A 10-by-4 grid where each digit key is a third of a row (10 / 3 units), so 1 to 9 form
        /// three rows of three. The bottom row pairs Shft and abc (each 10 / 6 units, together one
        /// third), then 0 (one third), then "." and backspace (one third together). Because widths
        /// are truncated to whole pixels, a row can come out a few pixels short of the control
        /// width, but it still fits on one row.
        /// </summary>
        private void CreateKeyboardNumeric()
        {
            iKeys.Clear();
            iKeysAcross = 10;
            iKeysDown = 4;

            double normalKeyWidth = iKeysAcross / 3d;
            double controlKeyWidth = iKeysAcross / 6d;

            iKeys.Add(new Key(this, Key.Action.Character, "1", "1", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "2", "2", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "3", "3", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "4", "4", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "5", "5", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "6", "6", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "7", "7", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "8", "8", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "9", "9", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Shift, "Shft", "Shft", controlKeyWidth));
            // Returns to the text layout chosen through Layout; shift has no visible effect here
            // because every key's shifted label matches its normal one.
            iKeys.Add(new Key(this, Key.Action.Alpha, "abc", "abc", controlKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, "0", "0", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Character, ".", ".", controlKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Backspace, "<", "<", controlKeyWidth));
        }

        /// <summary>
        /// A 10-by-4 grid: three rows of ten single-unit keys, then Shft and 123 at 10 / 6 units
        /// each, a 5-unit space bar and a 10 / 6-unit backspace. With a 300-pixel control, for
        /// example, that is 50 + 50 + 150 + 50 pixels, exactly one row.
        /// </summary>
        private void CreateKeyboardQwerty()
        {
            iKeys.Clear();
            iKeysAcross = 10;
            iKeysDown = 4;

            double normalKeyWidth = iKeysAcross / 2d;
            double controlKeyWidth = iKeysAcross / 6d;

            iKeys.Add(new Key(this, Key.Action.Character, "q", "Q", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "w", "W", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "e", "E", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "r", "R", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "t", "T", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "y", "Y", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "u", "U", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "i", "I", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "o", "O", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "p", "P", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "a", "A", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "s", "S", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "d", "D", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "f", "F", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "g", "G", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "h", "H", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "j", "J", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "k", "K", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "l", "L", 1));
            // Punctuation keys here pair two different symbols instead of a lower and upper case
            // letter, so shift selects the second symbol.
            iKeys.Add(new Key(this, Key.Action.Character, "'", "@", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "z", "Z", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "x", "X", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "c", "C", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "v", "V", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "b", "B", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "n", "N", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "m", "M", 1));
            iKeys.Add(new Key(this, Key.Action.Character, ",", "<", 1));
            iKeys.Add(new Key(this, Key.Action.Character, ".", ">", 1));
            iKeys.Add(new Key(this, Key.Action.Character, "/", "\\", 1));
            iKeys.Add(new Key(this, Key.Action.Shift, "Shft", "Shft", controlKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Numeric, "123", "123", controlKeyWidth));
            // The space key sends a space character through CharacterPressed like any other
            // character key.
            iKeys.Add(new Key(this, Key.Action.Character, " ", " ", normalKeyWidth));
            iKeys.Add(new Key(this, Key.Action.Backspace, "<", "<", controlKeyWidth));
        }
        #endregion
    }
}
