//---------------------------------------------------------------
// Stand-in for the host IDE's API: a plain in-memory replacement,
// not the IDE. It holds only what src/ and the example call.
//---------------------------------------------------------------
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.DeviceObject
{
	public enum AccessRight
	{
		None,
		Read,
		ReadWrite
	}

	public interface IDeviceObject : IObject
	{
		IEnumerable Connectors { get; }
	}

	public interface IDeviceObject6 : IDeviceObject
	{
		IStringTable2 StringTable { get; }
	}

	public interface IConnector
	{
		int ModuleType { get; }
		IParameterSet HostParameterSet { get; }
		IDeviceObject GetDeviceObject();
	}

	public interface IParameterSet : IEnumerable
	{
		IParameter GetParameter(long id);
	}

	public interface IParameter
	{
		string Value { get; }
		EnumerationValue EnumerationValue { get; }
	}

	public interface IParameter10 : IParameter
	{
		string ParamType { get; }
		IList<SubElement> SubElements { get; }
	}

	public interface IParameter12 : IParameter10
	{
		void SetUnit(StringRef unit);
		void SetAccessRight(bool online, AccessRight accessRight);
	}

	public interface IStringTable2
	{
		StringRef CreateStringRef(string stringNamespace, string identifier, string text);
	}

	// A string that a unit is set to; the stand-in keeps only its text.
	public class StringRef
	{
		public StringRef(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}

	public class StringTable : IStringTable2
	{
		public StringRef CreateStringRef(string stringNamespace, string identifier, string text)
		{
			return new StringRef(text);
		}
	}

	public class EnumerationValue
	{
		public EnumerationValue(string visibleName)
		{
			VisibleName = visibleName;
		}

		public string VisibleName { get; }
	}

	public class SubElement
	{
		public SubElement(string value)
		{
			Value = value;
		}

		public string Value { get; }
	}

	//---------------------------------------------------------------
	// A device owns its connectors; each connector hands it back.
	//---------------------------------------------------------------
	public class Device : IDeviceObject6
	{
		private readonly Connector[] connectors;

		public Device(params Connector[] connectors)
		{
			this.connectors = connectors;
			foreach (Connector connector in connectors)
			{
				connector.Device = this;
			}
		}

		public IEnumerable Connectors => connectors;
		public IStringTable2 StringTable { get; } = new StringTable();
	}

	public class Connector : IConnector
	{
		public Connector(int moduleType, params Parameter[] parameters)
		{
			ModuleType = moduleType;
			HostParameterSet = new ParameterSet(parameters);
		}

		public int ModuleType { get; }
		public IParameterSet HostParameterSet { get; }
		internal Device Device { get; set; }

		public IDeviceObject GetDeviceObject()
		{
			return Device;
		}
	}

	public class ParameterSet : Collection<Parameter>, IParameterSet
	{
		public ParameterSet(IList<Parameter> parameters) : base(parameters)
		{
		}

		public IParameter GetParameter(long id)
		{
			return this.FirstOrDefault(parameter => parameter.Id == id);
		}
	}

	//---------------------------------------------------------------
	// A parameter keeps the unit text and the access right last set
	// on it. A rule parameter carries its rule type and the values of
	// its sub-elements.
	//---------------------------------------------------------------
	public class Parameter : IParameter12
	{
		public Parameter(long id, string value, string paramType = null, params string[] subElementValues)
		{
			Id = id;
			Value = value;
			ParamType = paramType;
			SubElements = subElementValues.Select(subElementValue => new SubElement(subElementValue)).ToList();
		}

		public long Id { get; }
		public string Value { get; set; }
		public EnumerationValue EnumerationValue { get; set; }
		public string ParamType { get; }
		public IList<SubElement> SubElements { get; }
		public string UnitText { get; private set; }
		public AccessRight AccessRight { get; private set; } = AccessRight.ReadWrite;

		public void SetUnit(StringRef unit)
		{
			UnitText = unit.Text;
		}

		/// <summary>
		/// The online flag is ignored, so one access right stands for both modes, while a parameter
		/// in the IDE keeps its online and offline access rights apart.
		/// </summary>
		public void SetAccessRight(bool online, AccessRight accessRight)
		{
			AccessRight = accessRight;
		}
	}
}
