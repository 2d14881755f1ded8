/*
 * Holds the map directory, navigation voice, navigation software and route objective. The software
 * byte has a special value, 99, that defers to the user interface settings, so NavigationSoftware
 * returns the resolved choice. The objective is the only setting here that can be written.
 */
using System;
using Zaltelio.UI.Settings;

namespace Zaltelio.Parameters
{
	public class MapParameters : ParameterTypesDataRow
	{
		/// <summary>
		/// Fastest and Shortest alias the user-select values 2 and 3, while FastestFixed and
		/// ShortestWhenNotBusy alias the fixed values 0 and 1.
		/// </summary>
		public enum NavObjective : byte
		{
			QuickestFixed = 0,
			ShortestFixed = 1,
			QuickestUserSelect = 2,
			ShortestUserSelect = 3,
			ShortestTime = 4,
			ShortestAndMostFuelSaving = 5,
			FastestFixed = QuickestFixed,
			ShortestWhenNotBusy = ShortestFixed,
			Fastest = QuickestUserSelect,
			Shortest = ShortestUserSelect
		}

		private StringParameter iMapWorkingDirectory;
		private StringParameter iNavigationVoice;
		private ByteParameter iNavigationSoftware;
		private ByteParameter iNavigationObjective;

		#region Properties

		public String MapWorkingDirectory
		{
			get { return iMapWorkingDirectory.Value; }
		}

		public String NavigationVoice
		{
			get { return iNavigationVoice.Value; }
		}

		public NavSoftware NavigationSoftware
		{
			get
			{
				// When the stored byte is 99 the user's choice from UserInterfaceSettings is
				// returned; otherwise the stored byte is cast to NavSoftware directly.
				if (NavigationSoftwareUserSelected)
					return (NavSoftware)UserInterfaceSettings.NavigationSoftware;
				return (NavSoftware)iNavigationSoftware.Value;
			}
		}

		public Boolean NavigationSoftwareUserSelected
		{
			get
			{
				return (iNavigationSoftware.Value == 99);
			}
		}

		public NavObjective NavigationObjective
		{
			get { return (NavObjective)(iNavigationObjective.Value); }
			// The setter casts back to byte; values above 5 are stored as given, with no check.
			set { iNavigationObjective.Value = (byte)value; }
		}
		#endregion

		public MapParameters()
			: base(ParametersType.Map)
		{
			iMapWorkingDirectory = new StringParameter(ParameterIds.Map_MapWorkingDirectory, "Parameter.Map.WorkingDirectory", "USA Pennsylvania");
			iNavigationVoice = new StringParameter(ParameterIds.Map_NavigationVoice, "Parameter.Map.NavigationVoice", "English");
			// The default 100 is not 99, so by default NavigationSoftware returns the stored
			// value.
			iNavigationSoftware = new ByteParameter(ParameterIds.Map_NavigationSoftware, "Parameter.Map.NavigationSoftware", 100);
			iNavigationObjective = new ByteParameter(ParameterIds.Map_NavigationObjective, "Parameter.Map.NavigationObjective", (byte)NavObjective.QuickestFixed);

			Parameters.Add(iMapWorkingDirectory);
			Parameters.Add(iNavigationVoice);
			Parameters.Add(iNavigationSoftware);
			Parameters.Add(iNavigationObjective);
		}
	}
}
