namespace Zaltelio.Comms.Cradle
{
    public interface ICradleClient
    {
        /// <summary>
        /// Called when we get some content from the cradle.
        /// </summary>
        bool OnMessageFromCradle(byte[] aMsg);

        /// <summary>
        /// Used by the client to tell us what outputs should be set first.
        /// </summary>
        void OnSettingInitialCradleOutputs(ref ushort aSignals);

        /// <summary>
        /// Called when input(s) change state.
        /// </summary>
        void OnCradleInputChange(byte aMask, byte aState);
    }
}
