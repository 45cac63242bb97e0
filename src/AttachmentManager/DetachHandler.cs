using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.AttachmentManager
{
	/// <summary>
	/// Detaches objects from their attachment parents in the active station.
	/// </summary>
	public static class DetachHandler
	{
		/// <summary>
		/// Removes the attachments whose child is one of the objects, in one undo step.
		/// </summary>
		public static void DoDetach(object[] objects)
		{
			Station station = Station.ActiveStation;
			if (station == null)
				return;

			Project.UndoContext.AppendToUndoStep("Detach");
			try
			{
				foreach (Attachment att in station.Attachments.Where(a => objects.Contains(a.AttachmentChild)).ToArray())
					station.Attachments.Remove(att);
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}
	}
}
