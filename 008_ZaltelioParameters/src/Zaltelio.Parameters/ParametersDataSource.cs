/*
 * Wraps TableDataSource so that its indexer, selection and move operations return Parameter rather
 * than the base item type, casting each base result.
 */
using Zaltelio.Data;

namespace Zaltelio.Parameters
{
	public class ParametersDataSource : TableDataSource
	{
		public ParametersDataSource()
		{
		}

		/// <summary>
		/// These members hide rather than override the base ones, so callers get the typed versions
		/// only through a ParametersDataSource reference.
		/// </summary>
		public new Parameter this[int pos]
		{
			get
			{
				return (Parameter)base[pos];
			}
		}

		public new Parameter SelectedItem
		{
			get
			{
				return (Parameter)base.SelectedItem;
			}
		}

		public new Parameter MoveSelectedTop()
		{
			return (Parameter)base.MoveSelectedTop();
		}

		public new Parameter MoveSelectedUp()
		{
			return (Parameter)base.MoveSelectedUp();
		}

		public new Parameter MoveSelectedDown()
		{
			return (Parameter)base.MoveSelectedDown();
		}

		public new Parameter MoveSelectedBottom()
		{
			return (Parameter)base.MoveSelectedBottom();
		}
	}
}
