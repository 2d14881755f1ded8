/*
 * Keeps popups by name, along with a separate stack of names ordered most recent first. PoppedUp
 * moves a name to the front, and PopUpHidden removes a name and reports the new front name so it
 * can be restored. The stack is independent of the dictionary, and HideAll changes visibility
 * without touching the stack.
 */
namespace Zaltelio.UI.WindowManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zaltelio.UI.Controls;

    public class PopUpCollection
    {
        private Dictionary<string, PopUp> iPopUps;
        /// <summary>
        /// Index 0 holds the most recently popped-up name, and each name appears at most once.
        /// </summary>
        private List<string> iZOrder;

        public PopUpCollection()
        {
            this.iPopUps = new Dictionary<string, PopUp>();
            this.iZOrder = new List<string>();
        }

        public int Count { get { return this.iPopUps.Count; } }

        public bool PopUpsVisible
        {
            get
            {
                var values = this.iPopUps.Values;
                foreach (var current in values)
                {
                    if (current.Visible)
                    { return true; }
                }

                return false;
            }
        }


        public void Add(string aPopUpName, PopUp aPopUp)
        {
            // This throws ArgumentException if the name is already registered.
            iPopUps.Add(aPopUpName, aPopUp);
        }

        public PopUp GetPopUp(string aPopUpName)
        {
            PopUp popup = null;
            if (iPopUps.TryGetValue(aPopUpName, out popup))
            {
                return popup;
            }

            return null;
        }

        public void HideAll()
        {
            Dictionary<string, PopUp>.ValueCollection values = iPopUps.Values;
            foreach (PopUp pop in values)
            {
                if (pop.Visible)
                {
                    // Only popups that were visible lose their visibility and are notified that
                    // they were sent to the back.
                    pop.RemoveVisibility();
                    pop.OnSentToBack();
                }
            }
        }

        public void ResetPopUpZOrder()
        {
            iZOrder.Clear();
        }

        //When a popup becomes visible
        public void PoppedUp(string aPopUpName)
        {
            if (iZOrder.Count > 0)
            {
                if (iZOrder[0] == aPopUpName)
                {
                    //This popup is already on top, so don't add it again
                    return;
                }
                else
                {
                    //Remove the popup if it was already added
                    RemoveFromZOrder(aPopUpName);
                }
            }

            // Example: with [B, A], PoppedUp("A") removes A and reinserts it to give [A, B];
            // calling it again returns early.
            iZOrder.Insert(0, aPopUpName);
        }

        //When a popup becomes invisible
        //aRestorePopUpName: The name of the popup to reappear
        //Returns false if there are no further popups to reappear
        public bool PopUpHidden(string aHidePopUpName, out string aRestorePopUpName)
        {
            // Example: with [C, B, A], hiding C leaves [B, A] and reports B; hiding an absent name
            // still reports the current front.
            RemoveFromZOrder(aHidePopUpName);

            if (iZOrder.Count > 0)
            {
                aRestorePopUpName = iZOrder[0];
                return true;
            }
            else
            {
                aRestorePopUpName = string.Empty;
                return false;
            }
        }

        public bool IsPoppedUp(string aPopUpName)
        {
            return iZOrder.Contains(aPopUpName);
        }

        private void RemoveFromZOrder(string aPopUpName)
        {
            for (int i = 0; i < iZOrder.Count; i++)
            {
                if (iZOrder[i] == aPopUpName)
                {
                    iZOrder.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
