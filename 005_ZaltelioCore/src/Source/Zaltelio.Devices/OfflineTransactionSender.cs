namespace Zaltelio.Devices
{
    /// <summary>
    /// Interface that can be used to send offline transactions via a device, such as a gprs modem.
    /// </summary>
    public interface IOfflineTransactionSender
    {
        /// <summary>
        /// Check if the sender is enabled.
        /// </summary>
        /// <returns>True if we can send, else false.</returns>
        bool IsEnabled();

        /// <summary>
        /// Send a transaction.
        /// </summary>
        /// <param name="aData">The transaction to send.</param>
        /// <returns>True if sent, else false.</returns>
        bool SendTransaction(byte[] aData);
    }
}
