using System;
using System.Threading;
using Zaltelio.Core.Data;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.PaymentCard
{
  /// <summary>
  /// Handles external payment card communications for
  /// simulation/demonstration purposes: it flashes up a
  /// message and then reports that a payment has been made.
  /// </summary>
  class TestCardHandler : ExternalCardHandler
  {
    private Random iRandom = new Random();

    public TestCardHandler() { }

    public override void Initialise()
    {
      iInitialised = true;
      OnHandlerStatusChanged(HandlerStatus.Ready);
    }

    /// <summary>
    /// Blocks for about 3 seconds: three cycles of 667 + 333 ms.
    /// </summary>
    protected override void DoTransaction()
    {
      // Simulate the passenger paying on their card
      for (int i = 0; i < 3; i++)
      {
        OnProgressMessage("PAYMENT CARD TEST MODE");
        Thread.Sleep(667);
        OnProgressMessage(string.Empty);
        Thread.Sleep(333);
      }

      iTransaction.GatewayReference = Guid.NewGuid().ToString();
      // The range keeps the fake card number at exactly 10 digits.
      iTransaction.SetCardNumber(iRandom.Next(1000000000, int.MaxValue).ToString());

      // And report the payment as accepted
      iTransaction.Status = CardStatus.CardAccepted;
    }
  }
}
