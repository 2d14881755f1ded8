using System;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A screen shown over the others by the WindowManager; hiding it raises Hidden, so the screen or popup under it comes back.
    /// A popup that a newer popup covered and that is then hidden raises Hidden too, so it leaves the pop-up order.
    /// </summary>
    public class PopUp : ManagedScreen
    {
        public delegate void OnHiddenDelegate(PopUp aPopUp);

        public event OnHiddenDelegate Hidden;

        private bool iKeyPreview;
        private bool iOverrideGlobalUiDisable;
        private bool iCovered;

        public bool KeyPreview
        {
            get { return iKeyPreview; }
            set { iKeyPreview = value; }
        }

        public bool OverrideGlobalUiDisable
        {
            get { return iOverrideGlobalUiDisable; }
            set { iOverrideGlobalUiDisable = value; }
        }

        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                bool wasShown = base.Visible || iCovered;
                iCovered = false;
                base.Visible = value;
                if (wasShown && !value && Hidden != null)
                {
                    Hidden(this);
                }
            }
        }

        public PopUp(String aName, String aTitle)
            : base(aName, aTitle)
        {
        }

        /// <summary>
        /// Hides the popup without raising Hidden.
        /// </summary>
        public void RemoveVisibility()
        {
            iCovered = base.Visible;
            base.Visible = false;
        }

        protected virtual void OnCancelButtonClicked()
        {
            Visible = false;
        }
    }
}
