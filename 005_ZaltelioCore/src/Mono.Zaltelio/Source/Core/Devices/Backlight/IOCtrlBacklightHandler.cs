/*
 * Drives the backlight through operating-system IO-control calls, passing the AC and DC control
 * codes given at construction. The four-argument constructor sets no struct value and no reversal,
 * which selects the plain call. A non-zero struct value or a reversed flag selects the
 * struct-based call instead.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Devices.Backlight
{
    public class IOCtrlBacklightHandler : BacklightHandler
    {
        private uint iIOCtrlSetAc;
        private uint iIOCtrlSetDc;
        private uint iStructValue;
        private bool iReverseStructure;

        public IOCtrlBacklightHandler( int aMinimum, int aMaximum, uint aIoCtrlSetAc, uint aIoCtrlSetDc ) :
            this( aMinimum, aMaximum, aIoCtrlSetAc, aIoCtrlSetDc, 0, false )
        {}
              
        public IOCtrlBacklightHandler(int aMinimum, int aMaximum, uint aIoCtrlSetAc, uint aIoCtrlSetDc, uint aStructValue, bool aReverseStructure) : base(aMinimum, aMaximum)
        {
            iIOCtrlSetAc         = aIoCtrlSetAc;
            iIOCtrlSetDc         = aIoCtrlSetDc;
            iStructValue         = aStructValue;
            iReverseStructure    = aReverseStructure;
        }


        protected override bool SetBrightness(int aValue)
        {
            if (iStructValue == 0 && iReverseStructure == false)
            {
                return OpSystem.Current.SetIOCtrlBacklightBrightness(aValue, iIOCtrlSetAc, iIOCtrlSetDc);
            }
            
            return OpSystem.Current.SetIOCtrlStructBacklightBrightness(aValue, iStructValue, iIOCtrlSetAc, iIOCtrlSetDc, iReverseStructure);
        }
    }
}
