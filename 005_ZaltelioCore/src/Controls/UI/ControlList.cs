/*
 * Holds a control's children in order. Add and Remove keep each child's Parent and OwnerWindow in
 * step with the owner, and invalidate the child so it is redrawn. Empty goes through Remove for
 * each child, so every child is detached the same way.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// The child controls of a control, in painting order (the last added is on top).
    /// </summary>
    public class ControlList : IEnumerable<Control>
    {
        private Control iOwner;
        private List<Control> iControls;

        public ControlList(Control aOwner)
        {
            iOwner = aOwner;
            iControls = new List<Control>();
        }

        public int Count
        {
            get { return iControls.Count; }
        }

        public Control this[int aIndex]
        {
            get { return iControls[aIndex]; }
        }

        public void Add(Control aControl)
        {
            // A null is ignored; nothing stops the same control being added twice, and then it is
            // listed twice.
            if (aControl != null)
            {
                iControls.Add(aControl);
                aControl.Parent = iOwner;
                aControl.OwnerWindow = iOwner.OwnerWindow;
                // Called after Parent and OwnerWindow are set.
                aControl.Invalidate();
            }
        }

        public void Remove(Control aControl)
        {
            // Removing a control that is not in the list does nothing.
            if (aControl != null && iControls.Contains(aControl))
            {
                // Invalidated while it still has its parent and window; both are cleared after.
                aControl.Invalidate();
                iControls.Remove(aControl);
                aControl.Parent = null;
                aControl.OwnerWindow = null;
            }
        }

        public void Empty()
        {
            while (iControls.Count > 0)
            {
                // Takes the last child each time until none are left.
                Remove(iControls[iControls.Count - 1]);
            }
        }

        public IEnumerator<Control> GetEnumerator()
        {
            // Enumerates the live list, so adding or removing during a foreach throws
            // InvalidOperationException.
            return iControls.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
