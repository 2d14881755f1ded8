/*
 * Lists the kinds of data that can be awaited, with None meaning nothing is awaited.
 */
using Zaltelio.Data;
using Zaltelio.Core;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Theming;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.Core.Sound;
using Zaltelio.Parameters;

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
