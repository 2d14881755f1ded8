/*
 * A numeric keypad sits beside a scrolling text panel. Digits pressed on the keypad build a
 * message number of at most 999, which is shown in the panel's title. Each accepted change raises
 * MessageNumberChanged, and the listener can then set DataSource so the message text appears in
 * the panel. In portrait the panel sits above the keypad; otherwise the two sit side by side. Each
 * resize splits the space again.
 */
namespace Zaltelio.Taxi.UI.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	using Zaltelio.Data;
	using Zaltelio.Devices;
	using Zaltelio.Locales;
	using Zaltelio.Taxi.Data.DriverMessages;
	using Zaltelio.UI.Controls;
	using Zaltelio.UI.Drawing;
	using static Zaltelio.UI.Drawing.Painting;

	internal class DriverMsgsKeypadView : Control
	{
		/// <summary>
		/// Upper limit for the typed number; a digit that would push the value past it is dropped.
		/// </summary>
		private const int iMaximumDriverMessageNumber = 999;

		public delegate void OnMessageNumberChangedDelegate(int messageNumber);
		/// <summary>
		/// Raised with the parsed number after each accepted digit and after a backspace that
		/// leaves digits. It is not raised when the entry becomes empty.
		/// </summary>
		public event OnMessageNumberChangedDelegate MessageNumberChanged;

		#region Instance Variables

		private int iPadding;
		private DriverMessageDataRow iDataSource;
		/// <summary>
		/// Holds only the digit characters typed so far. It never starts with 0, and it is empty
		/// when nothing has been entered.
		/// </summary>
		private string iEnteredMessage;
		private bool iVerticalLayout;

		private NumericKeypad numericKeypad;
		private ScrollingTextPanel messageLabel;

		#endregion
		#region Properties

		public DriverMessageDataRow DataSource
		{
			get
			{
				return iDataSource;
			}

			set
			{
				// A null row clears the message text. In both cases the panel scrolls back to its
				// start.
				iDataSource = value;
				if (iDataSource != null)
				{
					this.messageLabel.Message = iDataSource.Message;
				}
				else
				{
					this.messageLabel.Message = string.Empty;
				}
				this.messageLabel.ScrollStart();
			}
		}

		public Font KeypadFont
		{
			get
			{
				return this.numericKeypad.Font;
			}

			set
			{
				this.numericKeypad.Font = value;
			}
		}

		#endregion
		#region Constructors

		/// <summary>
		/// InitializeComponent has to run first, because SetMessageNumberTitle and
		/// RearrangeControls both use the controls it creates.
		/// </summary>
		public DriverMsgsKeypadView(ScreenLogistics aScreen)
		{
			iPadding = aScreen.ControlPadding;
			iVerticalLayout = aScreen.IsPortrait;
			iEnteredMessage = string.Empty;
            this.InitializeComponent();
			SetMessageNumberTitle();
			RearrangeControls();
		}

		#endregion

		protected override void OnResized(Size newSize, Size oldSize)
		{
			base.OnResized(newSize, oldSize);

			RearrangeControls();
		}

		protected override void OnLocaleChanged()
		{
			base.OnLocaleChanged();
			SetMessageNumberTitle();
		}

		/// <summary>
		/// Worked example: with "12" entered, pressing 3 gives "123". That is 123, within the
		/// limit, so it is stored and the event fires with 123. Pressing 4 next gives 1234, which
		/// is over 999, so the digit is dropped and the entry stays "123".
		/// </summary>
		private void numericKeypad_NumberPressed(int number)
		{
			// Stop entry of 0 at the front of the number.
			if (number == 0 && iEnteredMessage.Length == 0)
			{
				return;
			}

			// Any parse failure is swallowed, which leaves the entry as it was.
			try
			{
				// Add the number to the entry.
				string newMessage = this.iEnteredMessage + number.ToString();

				// Convert the entry string (just the numbers) to a number.
				int messageNumber = int.Parse(newMessage);

				// Stop too large numbers being entered.
				if (messageNumber <= iMaximumDriverMessageNumber)
				{
					// Update the display with the new number.
					iEnteredMessage = newMessage;
					this.SetMessageNumberTitle();

					if (this.MessageNumberChanged != null)
					{
						this.MessageNumberChanged(messageNumber);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// When backspace empties the entry, the message text is cleared instead of raising the
		/// event. A backspace on an empty entry does nothing.
		/// </summary>
		private void numericKeypad_BackspacePressed()
		{
			// If there is something entered...
			if (iEnteredMessage.Length > 0)
			{
				// Remove the last number.
				this.iEnteredMessage = this.iEnteredMessage.Remove(this.iEnteredMessage.Length - 1, 1);
				this.SetMessageNumberTitle();

				if (this.iEnteredMessage.Length > 0)
				{
					try
					{
						// Convert the entry string (just the numbers) to a number.
						int messageNumber = int.Parse(this.iEnteredMessage);

						if (this.MessageNumberChanged != null)
						{
							this.MessageNumberChanged(messageNumber);
						}
					}
					catch
					{
					}
				}
				else
				{
					{
						// No message displayed
						messageLabel.Message = string.Empty;
						messageLabel.ScrollStart();
					}
				}
			}
		}

		/// <summary>
		/// Clearing resets the title and the message text but does not raise MessageNumberChanged.
		/// If nothing was entered, it does nothing.
		/// </summary>
		private void numericKeypad_ClearPressed()
		{
			if (iEnteredMessage.Length > 0)
			{
				this.iEnteredMessage = string.Empty;
				this.SetMessageNumberTitle();

				// No message displayed
				messageLabel.Message = string.Empty;
				messageLabel.ScrollStart();
			}
		}

		#region Methods

        private void InitializeComponent()
        {
            this.numericKeypad = new NumericKeypad();
            this.messageLabel = new ScrollingTextPanel();

            this.numericKeypad.Font = FontFactory.CreateFont(16.0f, FontStyle.Bold);
			this.numericKeypad.NumberPressed += new NumericKeypad.OnNumberPresssedDelegate(numericKeypad_NumberPressed);
			this.numericKeypad.BackspacePressed += new NumericKeypad.OnBackspacePresssedDelegate(numericKeypad_BackspacePressed);
			this.numericKeypad.ClearPressed += new NumericKeypad.OnClearPresssedDelegate(numericKeypad_ClearPressed);

			this.messageLabel.TranslateTitle = false;
			this.messageLabel.Title = string.Empty;
			this.messageLabel.TranslateMessage = false;
			this.messageLabel.Message = string.Empty;
			this.messageLabel.FrameThickness = 1;
			this.messageLabel.CornerArcSize = iVerticalLayout ? 0 : 4;

            this.Location = new Point(0, 0);
			this.Size = new Size(200, 200);
            Controls.Add(numericKeypad);
            Controls.Add(this.messageLabel);
        }

		/// <summary>
		/// Each control gets half of the size left after the padding gap. For example, a portrait
		/// Height of 400 with padding 10 puts the label at y 0 with height 195, and the keypad at y
		/// 205 with height 195.
		/// </summary>
		private void RearrangeControls()
		{
			if (iVerticalLayout)
			{
				numericKeypad.Location = new Point(0, (Height + iPadding) / 2);
				numericKeypad.Size = new Size(Width, (Height - iPadding) / 2);

				this.messageLabel.Location = new Point(0, 0);
				this.messageLabel.Size = new Size(Width, (Height - iPadding) / 2);
			}
			else
			{
				numericKeypad.Location = new Point((Width + iPadding) / 2, 0);
				numericKeypad.Size = new Size((Width - iPadding) / 2, Height);

				this.messageLabel.Location = new Point(0, 0);
				this.messageLabel.Size = new Size((Width - iPadding) / 2, Height);
			}
		}

		private void SetMessageNumberTitle()
		{
			// Shows the translated title followed by the digits, for example "<title>: 12". An
			// empty entry leaves only "<title>: ".
			string title = string.Format("{0}: {1}", Locale.Current.Translations["DriverMsgsKeypadView.MessageNumber.Title"], iEnteredMessage);

			messageLabel.Title = title;
			messageLabel.Invalidate();
		}
		
		#endregion Methods
	}
}
