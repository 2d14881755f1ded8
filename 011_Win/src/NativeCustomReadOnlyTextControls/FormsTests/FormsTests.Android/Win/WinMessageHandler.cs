/*
 * Base for platform message sources: subclasses supply a handle and call ProcessMessage, which
 * forwards each message to subscribers registered through a lock-free event.
 */
using System;
using System.Threading;
using AddressLookup;

namespace AddressLookup
{
	public abstract class WinMessageHandler
	{
		public delegate void MessageReceivedDelegate(int aMessage, int aLParam, int aWParam);
		MessageReceivedDelegate messageReceived;

		public event MessageReceivedDelegate MessageReceived
		{
			add
			{
				MessageReceivedDelegate temp = messageReceived;
				MessageReceivedDelegate exchangeValue;
				// Retries Combine and CompareExchange until no other thread has replaced the
				// delegate between the read and the swap, so concurrent subscriptions are not
				// lost.
				do
				{
					exchangeValue = temp;
					MessageReceivedDelegate newValue = (MessageReceivedDelegate)Delegate.Combine(exchangeValue, value);
					temp = Interlocked.CompareExchange(ref messageReceived, newValue, exchangeValue);
				} while(temp != exchangeValue);
			}
			remove
			{
				MessageReceivedDelegate temp = messageReceived;
				MessageReceivedDelegate exchangeValue;
				do
				{
					exchangeValue = temp;
					MessageReceivedDelegate newValue = (MessageReceivedDelegate)Delegate.Remove(exchangeValue, value);
					temp = Interlocked.CompareExchange(ref messageReceived, newValue, exchangeValue);
				} while(temp != exchangeValue);
			}
		}

		public abstract IntPtr GetHandle();

		protected void ProcessMessage(int aMessage, int aLParam, int aWParam)
		{
			// Does nothing when no handler is subscribed.
			if (messageReceived != null)
				messageReceived(aMessage, aLParam, aWParam);
		}
	}
}
