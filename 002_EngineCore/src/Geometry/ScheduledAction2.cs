/*
 * Fixes the generic action, collection, entry and step classes to UniqueId2 action and group ids
 * with a Node target. ScheduledAction2 constructors either take ids as given or draw new ones with
 * Next(), and the ref overloads write the drawn ids back to the caller. ActionBatch wraps each
 * entry set in an ActionCollection and adds it to its step list.
 */
using System;


namespace Geometry
{
	public sealed class ScheduledAction2 : NamedAction<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>
	{
		public ScheduledAction2(UniqueId2<Group> groupId, UniqueId2<ScheduledAction2> id) : base(groupId, id)
		{
		}
			
		/// <summary>
		/// Draws a new action id; the caller's id must be empty on entry and receives the drawn id
		/// afterwards.
		/// </summary>
		[CLSCompliant(false)]
		public ScheduledAction2(UniqueId2<Group> groupId, ref UniqueId2<ScheduledAction2> id) :
			base(groupId, UniqueId2<ScheduledAction2>.Next())
		{
			if (id.HasValue) throw new ArgumentException("Action Id cannot be valid when using automatic Id assignment.");

			// Writes the drawn id back through the ref argument.
			id = Id;
		}
			
		/// <summary>
		/// Draws both a group id and an action id; both ref arguments must be empty on entry and
		/// are filled once the base constructor has run.
		/// </summary>
		[CLSCompliant(false)]
		public ScheduledAction2(ref UniqueId2<Group> groupId, ref UniqueId2<ScheduledAction2> id) :
			base(UniqueId2<Group>.Next(), UniqueId2<ScheduledAction2>.Next())
		{
			if (id.HasValue) throw new ArgumentException("Action Id cannot be valid when using automatic Id assignment.");
			if (groupId.HasValue) throw new ArgumentException("Action group Id cannot be valid when using automatic Id assignment.");

			groupId = Group;
			id = Id;
		}
			
		/// <summary>
		/// Keeps the given group but draws a new action id.
		/// </summary>
		public ScheduledAction2(UniqueId2<Group> groupId) : base(groupId, UniqueId2<ScheduledAction2>.Next())
		{
		}
			
		/// <summary>
		/// Draws a new group id as well as a new action id.
		/// </summary>
		public ScheduledAction2() : base(UniqueId2<Group>.Next(), UniqueId2<ScheduledAction2>.Next())
		{
		}
			
		public ScheduledAction2(UniqueId2<Group> groupId, UniqueId2<ScheduledAction2> id, DataAction<Node> data) : base(groupId, id, data)
		{
		}
	}
}

namespace Geometry
{
	public sealed class ActionHandle : NamedActionCollection<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>
	{
	}
}

namespace Geometry
{
	public sealed class TypedActionHandle<TTag> : TaggedStep<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node, TTag>
	{
		public TypedActionHandle(ActionCollection actions, TTag tag) : base(actions, tag)
		{
		}
	}
}

namespace Geometry
{
	public sealed class Group
	{
	}
}

namespace Geometry
{
	public sealed class ActionEntry2 : ActionEntry<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>
	{
		public ActionEntry2(NamedAction<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node> action, Node target, object context, TickInterval interval) : base(action, target, context, interval)
		{
		}
	}
}

namespace Geometry
{
	public sealed class ActionCollection : ActionList<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>
	{
		public ActionCollection(System.Collections.Generic.ICollection<ActionEntry<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>> entries) : base(entries)
		{
		}
			
		public ActionCollection(ActionEntry<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node> entry) : base(entry)
		{
		}
	}
}

namespace Geometry
{
	public sealed class ActionBatch : StepList<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>
	{
		public ActionBatch()
		{
		}
			
		/// <summary>
		/// Wraps the whole entry set in one ActionCollection and adds it as a single item of the
		/// step list.
		/// </summary>
		public void Schedule(System.Collections.Generic.ICollection<ActionEntry<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>> entries)
		{
			var collection = new ActionCollection(entries);
			base.Add(collection);
		}
	}
}
