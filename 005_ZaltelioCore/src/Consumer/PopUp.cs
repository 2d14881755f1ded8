using System;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A screen shown over the others by the WindowManager; hiding it raises Hidden, so the screen or popup under it comes back.
    /// </summary>
    public class PopUp : ManagedScreen
    {
        public delegate void OnHiddenDelegate(PopUp aPopUp);

        public event OnHiddenDelegate Hidden;

        private bool iKeyPreview;
        private bool iOverrideGlobalUiDisable;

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
                bool wasVisible = base.Visible;
                base.Visible = value;
                if (wasVisible && !value && Hidden != null)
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
            base.Visible = false;
        }

        protected virtual void OnCancelButtonClicked()
        {
            Visible = false;
        }
    }
}
