/*
 * Defines byte codes for job information fields, plus a three-value internal grouping of pickup,
 * via and destination stops.
 */
namespace Zaltelio.Taxi.Data.Jobs
{
	public enum JobInfoField : byte
	{
		None = 0,
		Time,
		Pickup,
		Destination,
		Note,
		Customer,
		Via,
		AndVia,
		CashJob,
		AccountJob,
		PaymentMethod,
		CustomerName,
		CustomerPhone,
		JobNumber,
		MultiJobRef,
		AccountInfo,
		JourneyJobCode,
		SignatureMode,
		Price,
		Cost,
		Fare,
		PickupZone,
		JobTypes,
		CustomerCode,
		BookedForCompany,
		FlightNumber,
		ExtBookingRef,
		YourReference,
		Passengers,
		DropOffTime,
		DocketNumber,
		Extras,
		Luggage,
		House,
		CardJob,
		/// <summary>
		/// The explicit 64 leaves 35 to 63 unused; the members after it count on from here to
		/// Heading at 77.
		/// </summary>
		PickupWithCoordinates = 64,
		DestinationWithCoordinates,
		ViaWithCoordinates,
		MeterTariff,
		FavouriteDestinations,
		MeterTariff2,
		BinaryPrice,
		GratuityAmount,
		DispatchType,
		FareRecalculation,
		Coordinate,
		PassengerIndex,
		MiscFlags,
		Heading

	}

	/// <summary>
	/// Values are implicit: Pickup 0, Via 1, Destination 2.
	/// </summary>
	internal enum JobInfoGroup : byte
	{
		Pickup = 0,
		Via,
		Destination
	}
}
