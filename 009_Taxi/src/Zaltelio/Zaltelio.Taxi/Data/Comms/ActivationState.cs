namespace Zaltelio.Taxi.Data.Comms
{	
	public enum ActivationState
	{
		//	Value of 0 needs to be this to support serialisation. 
		Pending = 0,
		/// <summary>
		/// Later members are implicit, so inserting one renumbers every state after it.
		/// </summary>
		AwaitingResponse,
		Authorised,
		NotAuthorised,
		Unavailable,
		WrongCustomer
	}
}
