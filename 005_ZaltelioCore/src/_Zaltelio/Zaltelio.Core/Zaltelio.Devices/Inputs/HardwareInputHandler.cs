/*
 * Debounces a polled input. ReadState reports the inverse of ReadInput, and changes its result
 * only after the reading has differed from it for longer than the bounce time. Before Initialise
 * it returns false without reading.
 */
namespace Zaltelio.Devices
{
   /// <summary>
   /// Handles simple key transitions avoiding bounce
   /// </summary>
   public abstract class HardwareInputHandler
   {
      private bool iState;
      private bool iInitialised;
      private int iBounceTime;
      /// <summary>
      /// Time of the last poll whose reading agreed with the state. Initialise backdates it so the
      /// first differing reading takes effect at once.
      /// </summary>
      private int iLastChangeTime;

      public void Initialise(int aBounceTime)
      {
         iBounceTime = aBounceTime;
         iLastChangeTime = System.Environment.TickCount - aBounceTime - 1;
         iInitialised = true;
      }

      public bool ReadState()
      {
         if (iInitialised)
         {
            bool state = !ReadInput();
            // Example: with a 50 ms bounce time and the last agreeing poll at 1000 ms, the state
            // switches at the first differing poll after 1050 ms.
            if (state == iState)
            {
               iLastChangeTime = System.Environment.TickCount;
            }
            else if (System.Environment.TickCount - iLastChangeTime > iBounceTime)
            {
               iState = state;
            }
         }

         return iState;
      }

      protected abstract bool ReadInput();
   }
}
