using Zaltelio.Data;
using Zaltelio.Core;
using Zaltelio.UI.Forms;
using Zaltelio.Data.Controls;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Theming;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.UI.Forms;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.Core.Sound;
using Zaltelio.Parameters;
using Zaltelio.Communications;
using Zaltelio.Parameters.ParameterDataTables;
using Zaltelio.Parameters.ParameterData;
using Zaltelio.Parameters.Controls;
using Zaltelio.Comms.Controls;

namespace Zaltelio.Taxi.Data
{
  public enum AwaitDataMode
  {
    None,
    AwaitTimetable,
    AwaitTariff,
    AwaitChangeTariff,
    AwaitChipAndPin
  }
}
