//---------------------------------------------------------------
// Stand-in for the host IDE's API: a plain in-memory replacement,
// not the IDE. It holds only what src/ and the example call.
//---------------------------------------------------------------
using System;
using System.Collections.Generic;

namespace _3S.CoDeSys.Core.Objects
{
	public interface IObject
	{
	}

	public interface IMetaObjectStub
	{
		Type ObjectType { get; }
		int ProjectHandle { get; }
		Guid ObjectGuid { get; }
	}

	public interface IMetaObject
	{
		IObject Object { get; }
		bool IsToModify { get; }
		Guid ParentObjectGuid { get; }
	}

	public interface IObjectManager
	{
		IMetaObjectStub GetMetaObjectStub(int projectHandle, Guid objectGuid);
		IMetaObject GetObjectToRead(int projectHandle, Guid objectGuid);
		IMetaObject GetObjectToModify(int projectHandle, Guid objectGuid);
		void SetObject(IMetaObject metaObject, bool commit, object data);
	}

	public class InvalidObjectGuidException : Exception
	{
		public InvalidObjectGuidException(Guid objectGuid) : base("No object with guid " + objectGuid)
		{
		}
	}

	//---------------------------------------------------------------
	// One object held by the manager, with its parent's guid; a copy
	// with IsToModify set stands for an open edit.
	//---------------------------------------------------------------
	public class MetaObject : IMetaObject, IMetaObjectStub
	{
		public MetaObject(int projectHandle, Guid objectGuid, Guid parentObjectGuid, IObject obj, bool isToModify)
		{
			ProjectHandle = projectHandle;
			ObjectGuid = objectGuid;
			ParentObjectGuid = parentObjectGuid;
			Object = obj;
			IsToModify = isToModify;
		}

		public int ProjectHandle { get; }
		public Guid ObjectGuid { get; }
		public Guid ParentObjectGuid { get; }
		public IObject Object { get; }
		public Type ObjectType => Object.GetType();
		public bool IsToModify { get; internal set; }
	}

	//---------------------------------------------------------------
	// Holds the objects of the open projects in memory, by guid.
	//---------------------------------------------------------------
	public class ObjectManager : IObjectManager
	{
		private readonly Dictionary<Guid, MetaObject> objects = new Dictionary<Guid, MetaObject>();

		// Whether the last edit ended by SetObject was committed.
		public bool LastEditCommitted { get; private set; }

		public void Add(int projectHandle, Guid objectGuid, Guid parentObjectGuid, IObject obj)
		{
			objects[objectGuid] = new MetaObject(projectHandle, objectGuid, parentObjectGuid, obj, false);
		}

		public IMetaObjectStub GetMetaObjectStub(int projectHandle, Guid objectGuid)
		{
			return Find(projectHandle, objectGuid);
		}

		public IMetaObject GetObjectToRead(int projectHandle, Guid objectGuid)
		{
			return Find(projectHandle, objectGuid);
		}

		public IMetaObject GetObjectToModify(int projectHandle, Guid objectGuid)
		{
			MetaObject held = Find(projectHandle, objectGuid);
			// The edit copy shares the held Object, so changes made through it stay in place even
			// when SetObject is called with commit false, unlike the host IDE, where an
			// uncommitted edit is discarded.
			return new MetaObject(projectHandle, objectGuid, held.ParentObjectGuid, held.Object, true);
		}

		public void SetObject(IMetaObject metaObject, bool commit, object data)
		{
			((MetaObject)metaObject).IsToModify = false;
			LastEditCommitted = commit;
		}

		private MetaObject Find(int projectHandle, Guid objectGuid)
		{
			if (!objects.TryGetValue(objectGuid, out MetaObject metaObject) || (metaObject.ProjectHandle != projectHandle))
			{
				throw new InvalidObjectGuidException(objectGuid);
			}
			return metaObject;
		}
	}
}
