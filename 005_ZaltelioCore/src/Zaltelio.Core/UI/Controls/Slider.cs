using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
	/// <summary>
	/// Touch-sensitive slider bar.
	/// </summary>
	public class Slider : ProgressBar
	{
		public delegate void OnCurrentSetDelegate(int value);

		public event OnCurrentSetDelegate CurrentSet;

		public Slider()
		{
			iTheme = "Slider";
		}       

        /// <summary>
        /// Sets the progress bar and updates the level where the x and y are.
        /// </summary>
        /// <returns>True if the updated value is different to the current value</returns>
		private bool SetCurrentValueFromMousePos(int x, int y)
		{
			//The new current value
			int newCurrentValue = 0;

			// Are we over the minimum?
			if (x < 0)
				newCurrentValue = MinValue;
			// Are we over the maximum?
			else if (x >= this.Width)
				newCurrentValue = MaxValue;
			// Are in between the minimum and maximum?
			else 
			{
				// % represented by x
				double pos = ( (double) x / (double) this.Width ) * 100;
				// Slider represents 0 - MaxValue over 100%
				double newVal = ( MaxValue / 100.0 ) * pos;
				// Rounding
				newVal += 0.5;
				newCurrentValue = (int)newVal;
			}

			// Have we got a new value?
			if (newCurrentValue != this.CurrentValue)
			{
				// True only on a change, so callers repaint only then.
				this.CurrentValue = newCurrentValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A left mouse down has occurred in the client area.
		/// </summary>
		/// <param name="x">The x of the mouse location.</param>
		/// <param name="y">The y of the mouse location.</param>
		protected override void OnLeftMouseDown(int x, int y)
		{
			base.OnLeftMouseDown(x, y);

            //Set a new value if we need to and, if required, update the graphics
			if (SetCurrentValueFromMousePos(x, y) == true)
				Update(x, y);
		}

        /// <summary>
        /// A left mouse move has occurred in the client area.
        /// </summary>
        protected override void OnMouseMove(int x, int y)
        {
            base.OnMouseMove(x, y);

            //Make sure we're dragging
            if (Capture == true)
            {
                //Set a new value if we need to and, if required, update the graphics
                if (SetCurrentValueFromMousePos(x, y))
                    Update(x, y);
            }
        }

		/// <summary>
		/// A Left MouseUp has occurreed in the client area.
		/// </summary>
		/// <param name="x">The x of the mouse location.</param>
		/// <param name="y">The y of the mouse location.</param>
		protected override void OnLeftMouseUp(int x, int y)
		{
			base.OnLeftMouseUp(x, y);

			//Raise event.
			if (CurrentSet != null)
				CurrentSet(CurrentValue);
		}
	}
}
