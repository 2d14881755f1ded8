/*
 * Shows one external card transaction in a message box. SetInfo takes the transaction's own title
 * and info strings, scrolls back to the start and repaints.
 */
using Zaltelio.Taxi.Data;
using Zaltelio.Core.Sound;
using Zaltelio.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Theming;
using Zaltelio.UI.Drawing;
using Zaltelio.Parameters;
using Zaltelio.Devices;
using Zaltelio.Taxi.UI;

namespace Zaltelio.Taxi.UI.Controls 
{
  public class TransactionDetailsView : MessageBox
  {

    public TransactionDetailsView(ScreenLogistics aScreen)
    {
      FrameThickness = 1;
      FillCentre = true;
      HeaderMargin = 5;
      TranslateTitle = false;
      TranslateMessage = false;
    }

    public bool SetInfo(ExternalCardTransaction aTransaction)
    {
      if (aTransaction != null)
      {
        Title = aTransaction.BuildTitleString();
        Message = aTransaction.BuildInfoString();
        ScrollStart();
        Invalidate();

        return true;
      }
      else
      {
        // A null transaction leaves the current title and message as they were and returns false.
        return false;
      }
    }
  }
}
