using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.AttachmentManager
{
	/// <summary>
	/// Attaches objects to each other through the attachments of the active station.
	/// </summary>
	public static class AttachHandler
	{
		/// <summary>
		/// True when the object is the child of an attachment of the active station.
		/// </summary>
		public static bool IsAttached(object obj)
		{
			Station station = Station.ActiveStation;
			if (obj == null || station == null)
				return false;

			return station.Attachments.Any(a => a.AttachmentChild == obj);
		}

		/// <summary>
		/// True when the child is attachable, is not the parent, and the parent is neither below
		/// the child nor attached to it, directly or through other attachments.
		/// </summary>
		public static bool CanAttach(ProjectObject child, ProjectObject parent)
		{
			if (!(child is IAttachableChild) || child == parent)
				return false;

			Station station = Station.ActiveStation;
			// Walks up from the parent through both its owners and the parents it is attached to.
			var seen = new HashSet<ProjectObject>();
			var pending = new Stack<ProjectObject>();
			pending.Push(parent);
			while (pending.Count > 0)
			{
				ProjectObject po = pending.Pop();
				if (po == null || !seen.Add(po))
					continue;
				if (po == child)
					return false;

				pending.Push(po.Parent);
				if (station != null)
				{
					foreach (Attachment att in station.Attachments.Where(a => a.AttachmentChild == po))
						pending.Push(att.AttachmentParent);
				}
			}
			return true;
		}

		/// <summary>
		/// Attaches each object that can attach to the parent, in one undo step. The mount flag is
		/// kept on each attachment.
		/// </summary>
		public static void DoAttach(object[] objects, object parent, bool mount)
		{
			Station station = Station.ActiveStation;
			ProjectObject parentObj = parent as ProjectObject;
			if (station == null || parentObj == null)
				return;

			Project.UndoContext.AppendToUndoStep("Attach");
			try
			{
				foreach (ProjectObject child in objects.OfType<ProjectObject>())
				{
					if (CanAttach(child, parentObj))
						station.Attachments.Add(new Attachment { AttachmentParent = parentObj, AttachmentChild = child, Mount = mount });
				}
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}
	}
}
