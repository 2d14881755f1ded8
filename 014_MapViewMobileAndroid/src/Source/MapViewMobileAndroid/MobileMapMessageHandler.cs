using System;

namespace Zaltelio
{
	public class MobileMapMessageHandler: MapMessageHandler
	{
		// Create a window that will handle the message
		internal class MsgWindow
		{
			private	MobileMapMessageHandler iHandler;

			public	IntPtr Hwnd	{ get; set; }

		
			public MsgWindow(MobileMapMessageHandler aHandler)
			{
				iHandler = aHandler;
			}


			void WndProc(ref Message aMsg)
			{
				// LParam is passed before WParam to match OnReceivedMessage's parameter order.
				OnReceivedMessage(aMsg.Msg, (int)aMsg.LParam, (int)aMsg.WParam);
			}
		}

		internal class Message
		{
			public int Msg { get; set; }

			public IntPtr LParam { get; set; }

			public IntPtr WParam { get; set; }
		}


		private MsgWindow iMessageWindow;

		private AppPainter iPainter;

		/// <summary>
		/// Only the most recently constructed instance receives messages; earlier instances stop
		/// receiving them.
		/// </summary>
		private static MobileMapMessageHandler iHandler;
  

		// Create the message window -------------------------------------------
        public MobileMapMessageHandler()
        {
            // Create a window to handle the message
            iMessageWindow = new MsgWindow(this);

			// GetPainter returns null for handlers built this way.
			iPainter = null;

			iHandler = this;
        }


        // create the message handler with a specified painter
        internal MobileMapMessageHandler(AppPainter aPainter)
        {
            // Create a window to handle the message
            iMessageWindow = new MsgWindow(this);

            iPainter = aPainter;

			iHandler = this;
        }


		// Handle incoming messages -------------------------------------------------
		public static void OnReceivedMessage(int aMessage, int aLParam, int aWParam)
		{

			// Messages are logged even when no handler exists yet; such messages are then dropped.
			Android.Util.Log.Info("MobileMapMessageHandler", "OnReceivedMessage {0} {1} {2}", aMessage, aLParam, aWParam);

			// If a message handler exists
			if (iHandler != null)
			{
				// Send this message to the message handler
				iHandler.ProcessMessage(aMessage, aLParam, aWParam);

			}
		}


		// Get the message window's window handle -------------------------------------
		public override IntPtr GetHandle()
		{
			// IntPtr.Zero until something assigns Hwnd.
			return iMessageWindow.Hwnd;
		}


		// Get the painter --------------------------------------------------------
		public override AppPainter GetPainter()
		{
			return iPainter;
		}

		// Get the handler method ---------------------------------------------
		public override Action<int, int, int> GetMessageHandler()
		{
			Android.Util.Log.Info(iTag, "GetMessageHandler");

			// Static, so the returned delegate routes to the latest handler rather than to this
			// instance.
			return OnReceivedMessage;
		}


		private string iTag = "MobileMapMessageHandler";
	}
}
