/*
 * Turns text into an integer by deleting every non-digit character and parsing the rest, so
 * "12a-3" gives 123. Text with no digits yields BaseQuery.kInvalidStreetNameId.
 */
using System.Collections.Generic;

namespace AddressQuery
{
	internal static class Global
	{
		public static int StringToInteger(string text)
		{
			for (int i = text.Length, j = 0; j < i; ++j)
			{
				char ch = text[j];
				if (!char.IsDigit(ch))
				{
					text = text.Remove(j, 1);
					--j; --i;
				}
			}
	
			if (text.Length > 0)
			{
				return int.Parse(text);
			}

			return BaseQuery.kInvalidStreetNameId;
		}
	}
}
