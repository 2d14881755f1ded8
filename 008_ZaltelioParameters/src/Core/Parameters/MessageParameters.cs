/*
 * Holds the message store limit, display time, indicator bits and urgent-message handling, each as
 * a typed parameter with a default added to the base row's Parameters list.
 */
using System;
using Zaltelio.Data;


namespace Zaltelio.Parameters
{
	public class MessageParameters : ParameterTypesDataRow
	{
		private ByteParameter iMaxMessagesStored;
		private Int16Parameter iMessageDisplayTime;
		private ByteParameter iMessageIndicatorMode;
		private ByteParameter iUrgentMessageMode;

		#region Properties

		public Byte MaxMessagesStored
		{
			get { return iMaxMessagesStored.Value; }
		}

		public Int16 MessageDisplayTime
		{
			get { return iMessageDisplayTime.Value; }
		}

		public Boolean ShowIndicatorWhenMessageNotDismaissed
		{
			// Bit 1 of the indicator byte controls the undismissed-message indicator and bit 2 the
			// one for global messages; the default 2 turns on only the global one.
			get { return ((iMessageIndicatorMode.Value & 1) != 0); }
		}
		public Boolean ShowIndicatorForGlobalMessages
		{
			get { return ((iMessageIndicatorMode.Value & 2) != 0); }
		}

		public Boolean StoreSpecialJobAsMessage	
		{
			// True only on an exact match with StoreAsMessage, so any other byte value makes it
			// false.
			get { return iUrgentMessageMode.Value == (byte)UrgentMessageMode.StoreAsMessage; }
		}
		#endregion

		public MessageParameters()
			: base(ParametersType.Message)
		{
			iMaxMessagesStored = new ByteParameter(ParameterIds.Message_MaxMessagesStored, "Parameter.Message.MaxStored", 30);
			iMessageDisplayTime = new Int16Parameter(ParameterIds.Message_DisplayTime, "Parameter.Message.DisplayTime", 10000);
			iMessageIndicatorMode = new ByteParameter(ParameterIds.Message_IndicatorMode, "Parameter.Message.IndicatorMode", 2);
			iUrgentMessageMode = new ByteParameter(ParameterIds.Message_UrgentMessageMode, "Parameter.Message.UrgentMessageMode", 0);

			Parameters.Add(iMaxMessagesStored);
			Parameters.Add(iMessageDisplayTime);
			Parameters.Add(iMessageIndicatorMode);
			Parameters.Add(iUrgentMessageMode);
		}
	}
}
