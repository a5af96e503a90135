//---------------------------------------------------------------
// Stand-in for the host IDE's API: a plain in-memory replacement,
// not the IDE. It holds only what src/ and the example call.
//---------------------------------------------------------------
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.Core
{
	//---------------------------------------------------------------
	// The host hands in its object manager and engine; outside the
	// IDE the caller sets them.
	//---------------------------------------------------------------
	public static class SystemInstances
	{
		public static IObjectManager ObjectMgr { get; set; }
		public static Engine Engine { get; set; }
	}

	public class Engine
	{
		public ProjectManager Projects { get; } = new ProjectManager();
	}

	public class ProjectManager
	{
		public Project PrimaryProject { get; set; }
	}

	public class Project
	{
		public int Handle { get; set; }
	}
}
