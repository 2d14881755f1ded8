/*
 * Holds one page of a job: tagged items plus the page's screen flags, tab label, address, map
 * point, stage status and passenger index. Replace and SetAddress keep the page's screen and label
 * in step with its address item. AddPassengerDetails and InsertBeforeAddressIfNotEmpty place
 * passenger details around the first address item. Other methods read the items to build a phone
 * number, speech text or pre-accept summary.
 */
using System;
using System.Collections.Generic;

using Zaltelio.Core;
using Zaltelio.Core.Gps;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.Data.Jobs
{
	/// <summary>
	/// A group of tagged text items.
	/// If screen is non-zero, it has also got a map point to go with it.
	/// The first item is the page label, followed by the address.
	/// </summary>
	public class JobInfoItems : TaggedInfoCollection
	{
		/// <summary>
		/// Constant indicating that no passenger is associated with this page.
		/// </summary>
		public const byte KPassengerNone = 255;

		/// <summary>
		/// Bit flags; GetMapPoint and SetDestination test them with a bitwise AND, so one page can
		/// match several screen groups.
		/// </summary>
		private JobActionScreen iScreen;
		private string iTabLabel;
		private string iAddress;
		private string iOriginalDestination;
		private MapPoint iMapPoint;
		private JobStageStatus iStatus;
		private PassengerInfo iPassengerInfo;
		/// <summary>
		/// Index of the passenger this page belongs to, or KPassengerNone (255) when no passenger
		/// is linked.
		/// </summary>
		private byte iPassenger;

		public JobActionScreen Screen
		{
			get { return iScreen; }
		}

		/// <summary>
		/// The label is translated first, then the passenger description is appended. Only
		/// Completed and Current stages add a status suffix; Pending adds nothing.
		/// </summary>
		public string TranslatedTabLabel
		{
			get
			{
				string lLabel = Locale.Current.Translations[iTabLabel];

				if (iPassengerInfo != null)
				{
					lLabel += " " + iPassengerInfo.Description;

					switch (iStatus)
					{
						case JobStageStatus.Completed:
							lLabel += " - " + Locale.Current.Translations["JobStage.Completed"];
							break;
						case JobStageStatus.Current:
							lLabel += " - " + Locale.Current.Translations["JobStage.Current"];
							break;
					}
				}

				return lLabel;
			}
		}

		public string Address
		{
			get { return iAddress; }
			set { iAddress = value; }
		}

		public JobStageStatus Status
		{
			get { return iStatus; }
			set { iStatus = value; }
		}

		public PassengerInfo PassengerInfo
		{
			get { return iPassengerInfo; }
			set { iPassengerInfo = value; }
		}

		public MapPoint MapPoint
		{
			set { iMapPoint = value; }
		}

		public byte Passenger
		{
			get { return iPassenger; }
			set { iPassenger = value; }
		}

		/// <summary>
		/// The items of a page are job info items.
		/// </summary>
		public new JobInfoItem this[int pos]
		{
			get { return (JobInfoItem)base[pos]; }
		}

		public JobInfoItems(JobActionScreen aScreen, string aTabLabel, MapPoint aMapPoint, byte aPassenger)
		{
			iScreen = aScreen;
			iTabLabel = aTabLabel;
			iMapPoint = aMapPoint;
			iPassenger = aPassenger;
		}

		/// <summary>
		/// Copies only the screen, label, map point and passenger index. Items, address, original
		/// destination, status and passenger info start empty.
		/// </summary>
		public JobInfoItems(JobInfoItems aCopyFrom)
		{
			iScreen = aCopyFrom.iScreen;
			iTabLabel = aCopyFrom.iTabLabel;
			iMapPoint = aCopyFrom.iMapPoint;
			iPassenger = aCopyFrom.iPassenger;
		}

		public MapPoint GetMapPoint(JobActionScreen aScreen)
		{
			// Example: a page built for Pickup, queried with a mask that includes Pickup, returns
			// its point; queried with DestinationAny, it returns MapPoint.Invalid.
			return (iScreen & aScreen) != 0 ? iMapPoint : MapPoint.Invalid;
		}

		public string GetCustomerPhoneNumber()
		{
			foreach (JobInfoItem lItem in this)
			{
				if (lItem.UntranslatedTag == "JobMessageTag.Phone" && lItem.Text != null)
				{
					// Everything before the first digit is dropped. At least three characters from
					// that digit onward are needed: "Tel: 0123" gives start 5, 5 + 2 < 9, so
					// "0123" is returned.
					int lStart = lItem.Text.IndexOfAny("0123456789".ToCharArray());

					if (0 <= lStart && lStart + 2 < lItem.Text.Length)
					{
						return lItem.Text.Substring(lStart);
					}
				}
			}

			return null;
		}

		public bool IsShowDetailsBeforeAccept()
		{
			foreach (JobInfoItem lItem in this)
			{
				if (lItem.ShowBeforeAccept)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Each space becomes " , ", and each non-empty tag and text ends with ':'. Tag "Pick up"
		/// and text "10:20" give "Pick , up:10:20:".
		/// </summary>
		public string CreateJobTTS()
		{
			string lTTS = "";
			
			foreach (JobInfoItem lItem in this)
			{
				if (lItem.Tag.Length > 0)
				{
					string lRead = lItem.Tag.Replace(" ", " , ");
					lTTS += lRead + ":" ;
				}

				if (lItem.Text.Length > 0)
				{
					string lRead = lItem.Text.Replace(" ", " , ");
					lRead += ":";
					lTTS +=lRead;
				}
			}

			return lTTS;
		}

		public string BuildPreAcceptDetailsText()
		{
			TaggedInfoSummary lResult = new TaggedInfoSummary();

			foreach (JobInfoItem lItem in this)
			{
				if (lItem.ShowBeforeAccept)
				{
					lResult.Append(lItem);
				}
			}

			return lResult.Text;
		}

		/// <summary>
		/// Set the destination for the current screen and modify the destination text field.
		/// </summary>
		public void SetDestination(FavouriteAddressDataRow aDestination)
		{
			if ((iScreen & JobActionScreen.DestinationAny) != 0)
			{
				iMapPoint = aDestination.Coordinate;

				foreach (JobInfoItem lItem in this)
				{
					if (lItem.FieldId == JobInfoField.Destination)
					{
						// The first destination text is kept so later calls replace the bracket
						// rather than nest it: "Airport" becomes "Airport [A]", then "Airport
						// [B]".
						if (iOriginalDestination == null)
						{
							iOriginalDestination = lItem.Text;
						}

						lItem.Text = iOriginalDestination + " [" + aDestination.Address + "]";
						break;
					}
				}
			}
		}

		/// <summary>
		/// Items are compared pair by pair in order, so the same items in a different order are not
		/// identical.
		/// </summary>
		public bool IdenticalTo(JobInfoItems aItems)
		{
			bool lResult = true;

			if (Count != aItems.Count)
			{
				lResult = false;
			}
			else
			{
				for (int lIndex = 0; lIndex < Count; lIndex++)
				{
					JobInfoItem lMine = (JobInfoItem)this[lIndex];
					JobInfoItem lTheirs = (JobInfoItem)aItems[lIndex];

					if (!lMine.IsIdenticalTo(lTheirs))
					{
						lResult = false;
					}
				}
			}

			return lResult;
		}

		/// <summary>
		/// The search starts at aStart. The first item with the same field, or the same address or
		/// payment group, is removed, and the new item takes its slot. If nothing matches, lIndex
		/// ends at Count, so the item is appended.
		/// </summary>
		public void Replace(JobInfoItem aItem, int aStart)
		{
			bool lIsAddress = aItem.IsAddress;
			bool lIsPaymentType = aItem.IsPaymentType;
			int lIndex = aStart;

			for (; lIndex < Count; lIndex++)
			{
				JobInfoItem lToRemove = (JobInfoItem)Items[lIndex];

				if (lToRemove.FieldId == aItem.FieldId || (lIsAddress && lToRemove.IsAddress) || (lIsPaymentType && lToRemove.IsPaymentType))
				{
					Items.RemoveAt(lIndex);
					break;
				}
			}

			// An empty text removes the old item without adding a new one.
			if (aItem.Text.Length > 0)
			{
				Items.Insert(lIndex, aItem);
			}

			// Screen and tab label follow the new address even when its text was empty.
			if (lIsAddress)
			{
				bool lMultiStagePickup = ((iScreen & JobActionScreen.Multi) != 0);
				SetAddress(lMultiStagePickup, aItem);
			}
		}

		public void SetAddress(bool multiPickup, JobInfoItem aItem)
		{
			// The address is stored for any field. Field ids outside the three address groups
			// leave the screen and tab label unchanged.
			iAddress = aItem.Text;

			switch (aItem.FieldId)
			{
				case JobInfoField.Pickup:
				case JobInfoField.PickupWithCoordinates:
					iScreen = multiPickup ? JobActionScreen.PickupMulti : JobActionScreen.Pickup;
					iTabLabel = "JobInfoView.Tab.Pickup";
					break;
				case JobInfoField.Via:
				case JobInfoField.AndVia:
				case JobInfoField.ViaWithCoordinates:
					iScreen = multiPickup ? JobActionScreen.ViaMulti : JobActionScreen.Via;
					iTabLabel = "JobInfoView.Tab.Via";
					break;
				case JobInfoField.Destination:
				case JobInfoField.DestinationWithCoordinates:
					iScreen = multiPickup ? JobActionScreen.DestinationMulti : JobActionScreen.Destination;
					iTabLabel = "JobInfoView.Tab.Destination";
					break;
			}
		}

		public void AddPassengerDetails(IEnumerable<JobInfoItem> aPassengerDetails, bool aPickup)
		{
			int lManualInsertionPoint = 0;

			foreach (JobInfoItem lItem in aPassengerDetails)
			{
				switch (lItem.FieldId)
				{
					case JobInfoField.Time:
					case JobInfoField.CashJob:
					case JobInfoField.AccountJob:
					case JobInfoField.CardJob:
						if (aPickup)
						{
							// Time and payment items are inserted at the top in the order given,
							// without the empty-text check used for the other fields.
							Insert(lManualInsertionPoint++, lItem);
						}

						break;
					case JobInfoField.Note:
					case JobInfoField.YourReference:
						if (aPickup)
						{
							AddIfNotEmpty(lItem);
						}

						break;
					case JobInfoField.CustomerPhone:
						if (aPickup)
						{
							InsertBeforeAddressIfNotEmpty(lItem);
						}

						break;
					case JobInfoField.CustomerName:
						// Name is the only detail placed on every page. Phone goes on pickup pages
						// only, and drop-off time on non-pickup pages only.
						InsertBeforeAddressIfNotEmpty(lItem);
						break;
					case JobInfoField.DropOffTime:
						if (!aPickup)
						{
							InsertBeforeAddressIfNotEmpty(lItem);
						}

						break;
				}
			}
		}

		/// <summary>
		/// Inserts item immediately above the first address item.
		/// This ensures that this item appears immediately below the payment type.
		/// </summary>
		/// <param name="aItem">The item to add if the text is not empty.</param>
		private void InsertBeforeAddressIfNotEmpty(TaggedInfoItem aItem)
		{
			if (aItem.Text.Length > 0)
			{
				int lIndex = 0;

				// With no address item, lIndex reaches Count and the item is appended at the end.
				while (lIndex < Count && !((JobInfoItem)this.Items[lIndex]).IsAddress)
				{
					++lIndex;
				}

				Insert(lIndex, aItem);
			}
		}
	}
}
