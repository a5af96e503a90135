namespace VersaPLC.VersaPLCParameterInfo
{
    public static class DeviceDescriptorIds
	{
		// IOM as opposed to the VDM module
		public const int IOModuleModuleType = 40005;

		//Generic, system backplane module type.  The backplane has a special parameter, because it is helpful to remember & report system temperature units.
		public const int BackplaneModuleType = 40003;

		//"System Temperature" / "BasePlane" parameter -named ReportUnits in the configuration .
		public const int SystemTemperatureUnitsParameterId = 100100;
	}
}
