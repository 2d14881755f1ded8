/*
 * Implements BaseConnection over a radio transceiver chosen from the configured protocol; any
 * protocol not listed gets a HighSpeedModemTransceiver constructed with true. Received bytes reach
 * iRxPacketHandler through the transceiver's MessageReceived event. Outgoing messages are retried
 * until the transceiver accepts them or the channel-busy timeout passes. Channel numbers above 99
 * make the transceiver select its default channel instead.
 */
using System;
using System.Threading;

using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Devices;
using Zaltelio.Debug;

namespace Comms
{
  public class RadioBaseConnection : BaseConnection
  {
    public RadioBaseConnection(byte aInitialChannel, UInt16 aAckResponseTimeout, IBaseConnectionObserver aObserver)
      : base(Globals.CommsChannelType.Radio, aAckResponseTimeout, aObserver)
    {
      // E.g. an ack timeout of 3000 ms sets a 5000 ms channel-change delay.
      iChannelChangeDelayTime = aAckResponseTimeout + 2000;

      switch (Configuration.Current.Radio.ProtocolType)
      {
        case Globals.RadioProtocolType.Cradle:
          iRadioTransceiver = new CradleModemTranceiver(aInitialChannel, this);
          break;

        case Globals.RadioProtocolType.NotAvailable:
          iRadioTransceiver = new NoDataRadioTranceiver();
          break;

        case Globals.RadioProtocolType.HighSpeed:
          iRadioTransceiver = new HighSpeedModemTransceiver(false, aInitialChannel, this);
          break;

        case Globals.RadioProtocolType.DirectCable:
          iRadioTransceiver = new DirectCableModemTransceiver(this);
          break;

        default:
          iRadioTransceiver = new HighSpeedModemTransceiver(true, aInitialChannel, this);
          break;
      }

      iRadioTransceiver.MessageReceived += MessageReceived;
    }

    #region BaseConnection Overrides

    public override bool Start()
    {
      return iRadioTransceiver.Start();
    }

    /// <summary>
    /// Unsubscribing first means no message is handled while the radio is returned to the voice
    /// channel and stopped; serial radios switch at once and without a network update.
    /// </summary>
    public override void Stop(byte aRadioVoiceChannel)
    {
      iRadioTransceiver.MessageReceived -= MessageReceived;

      // Set default channel when terminating
      if (Configuration.Current.Radio.IsSerialRadio)
      {
        iRadioTransceiver.ChangeRadioChannel(aRadioVoiceChannel,
          Globals.ChannelChangeFlags.NoDelay | Globals.ChannelChangeFlags.NoNetworkUpdate);
      }
      iRadioTransceiver.Stop();
    }

    public override bool ChangeChannel(byte aChannel, Globals.ChannelChangeFlags aFlags, string aPhoneNumber)
    {
      // Channels 0 to 99 are radio channels; anything higher resets to the default channel and
      // reports false.
      if (aChannel <= 99)
      {
        // This delay provides the time for the mobile to unlock and return to radio channel
        if ((aFlags & Globals.ChannelChangeFlags.NoDelay) == 0)
        {
          ChannelChangeDelay();
        }
        return iRadioTransceiver.ChangeRadioChannel(aChannel, aFlags);
      }
      else
      {
        iRadioTransceiver.SetDefaultChannel();
        return false;
      }
    }

    /// <summary>
    /// The radio link does nothing on ping ticks.
    /// </summary>
    public override void HandlePinging(int aTickCount)
    {
    }

    public override void RadioVoiceVolumeChanged(int aLevel)
    {
      iRadioTransceiver.RadioVoiceVolumeChanged(aLevel);
    }

    protected override void Dispose(bool aDisposing)
    {
      DisposeUtils.DisposeIfNotNull(ref iRadioTransceiver);
    }

    protected override bool SendMessage(byte[] aMsg)
    {
      int startTickCount = Environment.TickCount;
      // A message exactly the header size carries no payload, i.e. an ack, and is sent as
      // ephemeral.
      bool isEphemeralMessage = aMsg.Length == AckPacketSize;

      // Retries every 10 to 49 ms; e.g. with a 500 ms busy timeout it gives up once more than 500
      // ms have passed since the first attempt.
      while (!iRadioTransceiver.Send(aMsg, isEphemeralMessage))
      {
        int passedMilliseconds = Environment.TickCount - startTickCount;

        if (Configuration.Current.Radio.ChannelBusyTimeout < passedMilliseconds)
        {
          return false;
        }

        int delay = iRandom.Next(10, 50);

        System.Threading.Thread.Sleep(delay);
      }
      return true;
    }

    #endregion

    #region Private

    /// <summary>
    /// Runs on whichever thread the transceiver raises the event from.
    /// </summary>
    private void MessageReceived(byte[] aMsg)
    {
      iRxPacketHandler.Handle(aMsg);
    }

    private int AckPacketSize
    {
      get {return Configuration.Current.Comm.MessageSystemHeaderSize;}
    }

    System.Random       iRandom = new System.Random();
    RadioTransceiver    iRadioTransceiver;

    #endregion
  }
}
