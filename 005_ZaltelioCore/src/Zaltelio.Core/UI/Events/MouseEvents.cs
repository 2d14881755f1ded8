/*
 * Mutable mouse event data: a position, a button and an action, each readable and writable through
 * properties.
 */
using System;

namespace Zaltelio.UI.Events
{
    public class MouseEventArguments
    {
        #region Nested members

        public enum MouseAction
        {
            /// <summary>
            /// Action values are fixed at 0 to 3 explicitly, so their numbers stay the same if the
            /// members are reordered.
            /// </summary>
            Down = 0,
            Up = 1,
            DoubleClick = 2,
            Move = 3,
        };

        /// <summary>
        /// Only two buttons exist; Left is the default value, 0.
        /// </summary>
        public enum MouseButton
        {
            Left,
            Right,
        };

        #endregion Nested members

        #region Private member data

        private int iX;
        private int iY;
        private MouseButton iButton;
        private MouseAction iAction;

        #endregion Private member data

        #region Public properties

        public int X
        {
            get { return iX; }
            set { iX = value; }
        }

        public int Y
        {
            get { return iY; }
            set { iY = value; }
        }

        public MouseButton Button
        {
            get { return iButton; }
            set { iButton = value; }
        }

        public MouseAction Action
        {
            get { return iAction; }
            set { iAction = value; }
        }

        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Defaults to a left-button press at (0, 0).
        /// </summary>
        public MouseEventArguments()
        {
            iX = 0;
            iY = 0;
            iButton = MouseButton.Left;
            iAction = MouseAction.Down;
        }

        /// <summary>
        /// Stores the arguments as given; the coordinates are not checked against any bounds.
        /// </summary>
        public MouseEventArguments(int x, int y, MouseButton button, MouseAction action)
        {
            iX = x;
            iY = y;
            iButton = button;
            iAction = action;
        }

        #endregion Constructors
    }
}
