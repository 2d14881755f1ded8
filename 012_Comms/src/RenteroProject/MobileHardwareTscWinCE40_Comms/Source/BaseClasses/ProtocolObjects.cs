namespace Comms
{
    /// <summary>
    /// Allows us to notify the interested parties that GPRS message have arrived.
    /// </summary>
    public delegate void GprsMessageReceivedDelegate(byte[] msg);
}
