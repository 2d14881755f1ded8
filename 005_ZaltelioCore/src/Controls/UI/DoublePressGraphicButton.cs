/*
 * A button that acts only on a second press made while a confirmation window is open. The first
 * click switches it to the confirmation theme, sets a waiting flag and starts a UI timer. A click
 * while the flag is set raises this class's own ButtonClicked event. The timer tick restores the
 * normal theme, clears the flag and stops the timer, which closes the window.
 */
using System;

using Zaltelio.OperatingSystems;

namespace Zaltelio.UI.Controls
{
    class DoublePressButton : GraphicButton
    {
        /// <summary>
        /// Declared with new, so it hides the base event: code holding a GraphicButton reference
        /// subscribes to every click, while code holding this type sees only second presses.
        /// </summary>
        public new event OnButtonClickedDelegate ButtonClicked;

        private ZaltelioTimer iDoubleTapTimer;
        private string iNormalTheme;
        private string iConfirmationTheme;
        private bool iWaitingSecondPress;
        
        public DoublePressButton(string aNormalTheme,string aConfirmationTheme) : base()
        {
            iNormalTheme = aNormalTheme;
            iConfirmationTheme = aConfirmationTheme;
            Theme = iNormalTheme;

            iDoubleTapTimer = OpSystem.Current.CreateUiTimer(new EventHandler(OnDoubleTapTimerTick), 2000);

            // Every base click goes through OnClicked, which decides whether it opens the window
            // or confirms it.
            base.ButtonClicked += OnClicked;
        }

        public override void OnClose()
        {
            base.OnClose();

            if (iDoubleTapTimer != null)
            {
                iDoubleTapTimer.Dispose();
            }
        }

        private void OnClicked()
        {
            if (iWaitingSecondPress)
            {
                if (ButtonClicked != null)
                {
                    ButtonClicked();
                }
            }
            else
            {
                Theme = iConfirmationTheme;
                Refresh();

                iWaitingSecondPress = true;
                // The timer's first tick ends the window.
                iDoubleTapTimer.Enabled = true;
            }
        }

        private void OnDoubleTapTimerTick(Object aSender, EventArgs aArgs)
        {
            Theme = iNormalTheme;
            Refresh();

            iWaitingSecondPress = false;
            iDoubleTapTimer.Enabled = false;
        }
    }
}
