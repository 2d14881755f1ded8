/*
 * Builds a multi-pickup job from a binary message or from an existing job. Each address field
 * carrying coordinates adds a page with its passenger index, and per-passenger details are stored
 * separately in iPassengerDetails. RefreshPassengerDetails copies those details back onto the
 * matching pages, and ModifyPassenger updates them. PostUpdatePages must run after all pages exist
 * so each page gets its PassengerInfo. SetCompletedStages then marks pages completed, current or
 * pending and picks the current pickup, destination and passenger.
 */
using System.IO;
using System.Collections.Generic;

using Zaltelio.Core;
using Zaltelio.Core.Gps;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.Data.Jobs
{
	public class JobMultiPickupDataRow : JobDataRow
	{
		/// <summary>
		/// One entry per passenger, indexed by the page's Passenger byte.
		/// </summary>
		private List<PassengerDetails> iPassengerDetails = new List<PassengerDetails>();
		/// <summary>
		/// Index of the current page; 255 means no stage is current.
		/// </summary>
		private int iStage;
		private PassengerInfo iPassenger;

		public JobMultiPickupDataRow(BinaryReader aReader)
		{
			int lPassengerDetailCount = 0;
			int lPaymentDetailCount = 0;
			int lReferenceCount = 0;
			int lCustomerNameCount = 0;
			int lCustomerPhoneCount = 0;
			// Collects general fields that arrive before any page exists; they are added to the
			// first page when its address arrives.
			List<JobInfoItem> lFirstPage = new List<JobInfoItem>();

			// Skip the stage count.
			aReader.ReadByte();

			// Read the field count.
			byte lFieldCount = aReader.ReadByte();

			for (byte lFieldIndex = 0; lFieldIndex < lFieldCount; lFieldIndex++)
			{
				JobInfoField lFieldId = JobInfoField.None;
				JobInfoItem lField = ParseField(aReader, out lFieldId);

				switch (lFieldId)
				{
					case JobInfoField.Time:
						if (lPassengerDetailCount == 0)
						{
							// Only the first Time sets the job time.
							Time = lField.Text;
						}

						// Each Time, payment, note, name or phone count starts a new passenger
						// once it passes the list size. Time, Cash, Time, Account puts Time and
						// Cash in passenger 0, and the second Time and Account in passenger 1.
						AddPassengerDetail(lField, ++lPassengerDetailCount);
						break;
					case JobInfoField.Note:
						AddPassengerDetail(lField, ++lReferenceCount);
						break;
					case JobInfoField.CashJob:
					case JobInfoField.AccountJob:
					case JobInfoField.CardJob:
						AddPassengerDetail(lField, ++lPaymentDetailCount);
						break;
					case JobInfoField.CustomerName:
						AddPassengerDetail(lField, ++lCustomerNameCount);
						break;
					case JobInfoField.CustomerPhone:
						AddPassengerDetail(lField, ++lCustomerPhoneCount);
						break;
					case JobInfoField.YourReference:
					case JobInfoField.DropOffTime:
						// A count of 0 never starts a new entry, so these go to the last passenger
						// (or a new first one).
						AddPassengerDetail(lField, 0);
						break;
					case JobInfoField.PickupWithCoordinates:
					case JobInfoField.DestinationWithCoordinates:
					case JobInfoField.ViaWithCoordinates:
						// The page was just added by ParseAddress for this field, so the last page
						// is the one this address belongs to.
						if (Pages.Count > 0)
						{
							JobInfoItems lPage = Pages[Pages.Count - 1];
							lPage.Address = lField.Text;

							if (Pages.Count == 1)
							{
								SetShortLineText(lField.Text);

								// Buffered general fields go before the address on the first page.
								foreach (JobInfoItem lFirstPageItem in lFirstPage)
								{
									lPage.Add(lFirstPageItem);
								}
							}

							lPage.Add(lField);
							RefreshPassengerDetails(lPage);
						}

						break;
					case JobInfoField.House:
						if (Pages.Count > 0)
						{
							JobInfoItems lPage = Pages[Pages.Count - 1];
							int lInsertionPoint = 0;

							// lInsertionPoint is incremented after the address is found, so the
							// house item lands just below the first address. Items [Note, Pickup]
							// give index 2. With no address, it is appended.
							for (bool lFound = false; lInsertionPoint < lPage.Count && !lFound; lInsertionPoint++)
							{
								lFound = ((JobInfoItem)lPage.Items[lInsertionPoint]).IsAddress;
							}

							lPage.Insert(lInsertionPoint, lField);
						}

						break;
					default:
						if (Pages.Count > 0)
						{
							Pages[0].Add(lField);
						}
						else
						{
							// Once a page exists, later general fields go straight to the first
							// page.
							lFirstPage.Add(lField);
						}

						break;
				}
			}

			PostUpdatePages();
			// No stage is current until SetCompletedStages runs.
			iStage = 255;
		}

		/// <summary>
		/// Existing pages are cut or padded to aTotalStages. Padding pages are Via pages with no
		/// passenger and an invalid map point.
		/// </summary>
		public JobMultiPickupDataRow(JobDataRow aCopyFrom, byte aTotalStages)
			: base(aCopyFrom, true)
		{
			// Fill the pages with dummy items until we have the required number of stages.
			while (Pages.Count > aTotalStages)
			{
				Pages.RemoveAt(aTotalStages);
			}

			while (Pages.Count < aTotalStages)
			{
				AddPage(JobActionScreen.ViaMulti, string.Empty, MapPoint.Invalid, JobInfoItems.KPassengerNone);
			}

			PostUpdatePages();

			// A multi job keeps its passengers. A plain job's first page becomes passenger 0.
			if (aCopyFrom is JobMultiPickupDataRow)
			{
				iPassengerDetails.AddRange(((JobMultiPickupDataRow)aCopyFrom).iPassengerDetails);
			}
			else
			{
				// When converting a standard job to a multi job, save the first page so that any
				// additional changes made will be added to the first page.  This allows us to
				// show a single passenger job as a multi passenger job and then allow the passengers
				// to be added later, e.g. following a progress update or a label on the job.
				if (aCopyFrom.Pages.Count > 0)
				{
					iPassengerDetails.Add(new PassengerDetails(aCopyFrom.Pages[0]));
				}
			}
		}

		public override int CurrentStage
		{
			get { return iStage; }
		}

		public override PassengerInfo CurrentPassenger
		{
			get { return iPassenger; }
		}

		public override bool SetCompletedStages(byte[] aBitmask)
		{
			int lOldStage = iStage;
			iStage = 255;
			int lPageCount = Pages.Count;
			// One bit per page, read from the most significant bit down; every eight pages move to
			// the next byte.
			int lCompletedMask = 0x80;
			int lMaskByteIndex = 0;

			for (int lPageIndex = 0; lPageIndex < lPageCount; lPageIndex++)
			{
				JobInfoItems lPage = Pages[lPageIndex];

				// A null mask marks every page completed. Pages past the end of the mask count as
				// not completed.
				if (aBitmask == null || (lMaskByteIndex < aBitmask.Length && (aBitmask[lMaskByteIndex] & lCompletedMask) != 0))
				{
					lPage.Status = JobStageStatus.Completed;
				}
				else if (iStage > lPageIndex)
				{
					// The first page that is not completed becomes current and sets Pickup,
					// Destination and the current passenger. With three pages and mask {0x80},
					// page 0 is completed, page 1 is current and page 2 is pending.
					iStage = lPageIndex;
					lPage.Status = JobStageStatus.Current;
					Pickup = lPage.GetMapPoint(JobActionScreen.PickupAnyViaMulti);
					Destination = lPage.GetMapPoint(JobActionScreen.DestinationAny);
					iPassenger = lPage.PassengerInfo;
				}
				else
				{
					lPage.Status = JobStageStatus.Pending;
				}

				lCompletedMask >>= 1;

				if (lCompletedMask == 0)
				{
					++lMaskByteIndex;
					lCompletedMask = 0x80;
				}
			}

			// Returns true only when the current stage moved, including to or from 255.
			return lOldStage != iStage;
		}

		protected override void SetShortLineText(string aText)
		{
			base.SetShortLineText("(...) " + aText);
		}

		protected override void RefreshPassengerDetails(byte aPassenger)
		{
			int lPageCount = Pages.Count;

			for (int lPageIndex = 0; lPageIndex < lPageCount; lPageIndex++)
			{
				// The last page also gets this passenger's details when the passenger has no
				// destination page of its own.
				if (Pages[lPageIndex].Passenger == aPassenger || (lPageIndex + 1 == lPageCount && !PassengerHasDestination(aPassenger)))
				{
					RefreshPassengerDetails(Pages[lPageIndex]);
				}
			}
		}

		protected override void RefreshPassengerDetails(JobInfoItems aPage)
		{
			byte lPassenger = aPage.Passenger;
			bool lPickup = JobActionScreen.PickupMulti == aPage.Screen;
			bool lDestination = JobActionScreen.DestinationMulti == aPage.Screen;

			// Old detail items are removed first, so a refresh never duplicates them.
			aPage.Items.RemoveAll(JobInfoItem.IsPassengerDetail);

			if (lPassenger < iPassengerDetails.Count)
			{
				aPage.AddPassengerDetails(iPassengerDetails[lPassenger], lPickup);
			}
			else if (lDestination)
			{
				for (int lIndex = 0; lIndex < iPassengerDetails.Count; lIndex++)
				{
					if (!PassengerHasDestination((byte)lIndex))
					{
						aPage.AddPassengerDetails(iPassengerDetails[lIndex], false);
					}
				}
			}
		}

		protected override void ModifyPassenger(JobInfoItem aItem, byte aPassenger, List<JobInfoItem> aChanges)
		{
			if (aPassenger != JobInfoItems.KPassengerNone)
			{
				// The list grows with empty entries until the passenger index exists.
				while (aPassenger >= iPassengerDetails.Count)
				{
					iPassengerDetails.Add(new PassengerDetails());
				}

				PassengerDetails lDetails = iPassengerDetails[aPassenger];
				int lIndex = 0;
				bool lIsPaymentType = aItem.IsPaymentType;

				for (; lIndex < lDetails.Count; lIndex++)
				{
					JobInfoItem lItem = lDetails[lIndex];

					// Same field, or any payment type, is replaced in place; an empty text only
					// removes.
					if (lItem.FieldId == aItem.FieldId || (lIsPaymentType && lItem.IsPaymentType))
					{
						lDetails.RemoveAt(lIndex);
						break;
					}
				}

				if (aItem.Text.Length > 0)
				{
					lDetails.Insert(lIndex, aItem);
				}
			}

			// The change is recorded even for KPassengerNone.
			aChanges.Add(aItem);

			// The job time follows a Time change only when the last page belongs to that
			// passenger.
			if (aItem.FieldId == JobInfoField.Time && Pages.Count > 0 && Pages[Pages.Count - 1].Passenger == aPassenger)
			{
				Time = aItem.Text;
				SetPickupDueToday();
			}
		}

		protected override string ParseBinaryField(JobInfoField aField, byte[] aData)
		{
			switch (aField)
			{
				case JobInfoField.PickupWithCoordinates:
					return ParseAddress(JobActionScreen.PickupMulti, "JobInfoView.Tab.Pickup", aData);
				case JobInfoField.DestinationWithCoordinates:
					return ParseAddress(JobActionScreen.DestinationMulti, "JobInfoView.Tab.Destination", aData);
				case JobInfoField.ViaWithCoordinates:
					return ParseAddress(JobActionScreen.ViaMulti, "JobInfoView.Tab.Via", aData);
				default:
					return base.ParseBinaryField(aField, aData);
			}
		}

		private string ParseAddress(JobActionScreen aScreen, string aTitle, byte[] aData)
		{
			// The map point is read from the start, byte 8 is the passenger index, and the rest is
			// the address text in the configured encoding. Shorter data adds no page and yields an
			// empty string.
			if (aData.Length >= 9)
			{
				AddPage(aScreen, aTitle, ParseMapPoint(aData, 0), aData[8]);
				return Configuration.Current.Identity.LanguageEncoding.GetString(aData, 9, aData.Length - 9);
			}

			return string.Empty;
		}

		/// <summary>
		/// Must be called at the end of the constructor.
		/// Allows passenger information to be added to the pages created in AddPage.
		/// </summary>
		private void PostUpdatePages()
		{
			// PassengerInfo numbers pages by their position, not by their Passenger byte.
			byte lTotalPassengers = (byte)Pages.Count;

			for (byte lPassenger = 0; lPassenger < lTotalPassengers; lPassenger ++)
			{
				JobInfoItems lItems = Pages[lPassenger];
				lItems.PassengerInfo = new PassengerInfo(lPassenger, lTotalPassengers);
			}
		}

		private bool PassengerHasDestination(byte aPassenger)
		{
			foreach (JobInfoItems lPage in Pages)
			{
				if (lPage.Passenger == aPassenger && lPage.Screen == JobActionScreen.DestinationMulti)
				{
					return true;
				}
			}

			return false;
		}

		private void AddPassengerDetail(JobInfoItem aItem, int aItemCount)
		{
			// A new entry is also started when the list is empty, so a count of 0 still has
			// somewhere to go.
			if (iPassengerDetails.Count < aItemCount || iPassengerDetails.Count == 0)
			{
				iPassengerDetails.Add(new PassengerDetails());
			}

			iPassengerDetails[iPassengerDetails.Count - 1].Add(aItem);
		}
	}
}
