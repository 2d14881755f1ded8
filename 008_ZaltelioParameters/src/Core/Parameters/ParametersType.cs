namespace Zaltelio.Parameters
{
	/// <summary>
	/// Names (translation keys) of the parameter groups.
	/// </summary>
	public static class ParametersType
	{
		public const string Gps = "ParametersType.Gps";
		public const string Job = "ParametersType.Job";
		public const string Emergency = "ParametersType.Emergency";
		public const string Identity = "ParametersType.Identity";
		public const string Message = "ParametersType.Message";
		public const string Map = "ParametersType.Map";
	}
}
