/*
 * Table source for favourite addresses, adding nothing to its base.
 */
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Addresses
{
    class FavouriteAddressDataSource : TableDataSource
    {
    }
}
