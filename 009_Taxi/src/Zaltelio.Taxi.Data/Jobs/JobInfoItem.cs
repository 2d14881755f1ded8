using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Jobs
{
	/// <summary>
	/// A tagged string of data describing some aspect of a job.
	/// Details whether the item should be shown before accepting the job.
	/// </summary>
	public class JobInfoItem : TaggedInfoItem
	{
		private bool iShowBeforeAccept;
		private JobInfoField iFieldId;

		/// <summary>
		/// Returns false if the item is not shown before accepting the job.
		/// </summary>
		public bool ShowBeforeAccept
		{
			get { return iShowBeforeAccept; }
		}

		/// <summary>
		/// Returns the binary type of the info.
		/// </summary>
		public JobInfoField FieldId
		{
			get { return iFieldId; }
		}

		/// <summary>
		/// Returns true if FieldId relates to an address.
		/// </summary>
		public bool IsAddress
		{
			get
			{
				// Plain and WithCoordinates variants both count, so Replace lets any address
				// replace any other address.
				switch (iFieldId)
				{
					case JobInfoField.Pickup:
					case JobInfoField.Destination:
					case JobInfoField.Via:
					case JobInfoField.AndVia:
					case JobInfoField.PickupWithCoordinates:
					case JobInfoField.DestinationWithCoordinates:
					case JobInfoField.ViaWithCoordinates:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Returns true if FieldId relates to a payment type.
		/// </summary>
		public bool IsPaymentType
		{
			get
			{
				// Payment types exclude one another: Replace and ModifyPassenger swap one payment
				// type for another.
				switch (iFieldId)
				{
					case JobInfoField.CashJob:
					case JobInfoField.AccountJob:
					case JobInfoField.CardJob:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Constructor to make sub-class constructors easier to write.
		/// Set the information about this line item.
		/// </summary>
		public JobInfoItem()
		{
			// FieldId keeps the enum's default value.
			iShowBeforeAccept = false;
		}

		/// <summary>
		/// Constructor for a data item with a tag and a value.
		/// </summary>
		/// <param name="tag">The tag that provides information about the data e.g. 'Time'.</param>
		/// <param name="text">The data i.e. '10:20'.</param>
		/// <param name="showBeforeAccept">True if the data should be shown before accepting the job.</param>
		/// <param name="aFieldId">Datatype binary ID.</param>
		public JobInfoItem(string tag, string text, bool showBeforeAccept, JobInfoField aFieldId)
			: base(tag, text)
		{
			iShowBeforeAccept = showBeforeAccept;
			iFieldId = aFieldId;
		}

		/// <summary>
		/// Constructor for a plain data item with a tag and a value, shown before accepting the job.
		/// </summary>
		public JobInfoItem(string tag, string text)
			: this(tag, text, true, JobInfoField.None)
		{
		}

		/// <summary>
		/// Returns true if the item should be added to the passenger's details.
		/// </summary>
		public static bool IsPassengerDetail(TaggedInfoItem aItem)
		{
			// This set must match the fields AddPassengerDetails re-inserts, because pages drop
			// these items before refreshing them. Anything that is not a JobInfoItem is never a
			// passenger detail.
			if (aItem is JobInfoItem)
			{
				switch (((JobInfoItem)aItem).FieldId)
				{
					case JobInfoField.Time:
					case JobInfoField.Note:
					case JobInfoField.CashJob:
					case JobInfoField.AccountJob:
					case JobInfoField.CustomerName:
					case JobInfoField.CustomerPhone:
					case JobInfoField.YourReference:
					case JobInfoField.DropOffTime:
					case JobInfoField.CardJob:
						return true;
				}
			}

			return false;
		}
	}
}
