using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.AttachmentManager
{
	public sealed class AttachCommands
	{

		private AttachCommands()
		{

		}

		private static ProjectObject _highlightedObject;
		private static System.Windows.Forms.Timer m_timer;

		/// <summary>
		/// Hooks up all events to handle the attach groups and the detach command.
		/// </summary>
		public static void Initialize()
		{
			//Attach to the arm commands
			CommandBarButtonGroup grpAttachArms = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("AttachMechGroup");
			grpAttachArms.DisplayCommandGroup += new DisplayCommandGroupEventHandler(grpAttachGeneric_DisplayCommandGroup);
			grpAttachArms.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(grp_ExecuteCommand);
			grpAttachArms.TrackCommandBarControl += new TrackCommandBarControlEventHandler(grp_TrackCommandBarControl);

			//Attach to the part commands
			CommandBarButtonGroup grpAttachParts = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("AttachPartGroup");
			grpAttachParts.DisplayCommandGroup += new DisplayCommandGroupEventHandler(grpAttachGeneric_DisplayCommandGroup);
			grpAttachParts.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(grp_ExecuteCommand);
			grpAttachParts.TrackCommandBarControl += new TrackCommandBarControlEventHandler(grp_TrackCommandBarControl);

			CommandBarButtonGroup grpAttachGCG = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("AttachGCGGroup");
			grpAttachGCG.DisplayCommandGroup += new DisplayCommandGroupEventHandler(grpAttachGeneric_DisplayCommandGroup);
			grpAttachGCG.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(grp_ExecuteCommand);
			grpAttachGCG.TrackCommandBarControl += new TrackCommandBarControlEventHandler(grp_TrackCommandBarControl);


			//Attach to the workobject commands
			CommandBarButtonGroup grpAttachWorkobjects = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("AttachWorkobjectGroup");
			grpAttachWorkobjects.DisplayCommandGroup += new DisplayCommandGroupEventHandler(grpAttachWobj_DisplayCommandGroup);
			grpAttachWorkobjects.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(grp_ExecuteCommand);
			grpAttachWorkobjects.TrackCommandBarControl += new TrackCommandBarControlEventHandler(grp_TrackCommandBarControl);

			//Attach to the generic commands
			CommandBarButtonGroup grpAttachMisc = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("AttachMiscGroup");
			grpAttachMisc.DisplayCommandGroup += new DisplayCommandGroupEventHandler(grpAttachGeneric_DisplayCommandGroup);
			grpAttachMisc.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(grp_ExecuteCommand);
			grpAttachMisc.TrackCommandBarControl += new TrackCommandBarControlEventHandler(grp_TrackCommandBarControl);

			// Attach to the detach command
			CommandBarButton btnDetachObjects = CommandBarButton.FromID("DetachObject");
			btnDetachObjects.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
			btnDetachObjects.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);

			// Attach to the attach to static command
			CommandBarButtonGroup grpAttachStatic = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("AttachSCGroup");
			grpAttachStatic.DisplayCommandGroup += new DisplayCommandGroupEventHandler(grpAttachGeneric_DisplayCommandGroup);
			grpAttachStatic.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(grp_ExecuteCommand);
			grpAttachStatic.TrackCommandBarControl += new TrackCommandBarControlEventHandler(grp_TrackCommandBarControl);

			// Attach to light command
			CommandBarButtonGroup grpAttachLight = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("AttachLightGroup");
			grpAttachLight.DisplayCommandGroup += new DisplayCommandGroupEventHandler(grpAttachGeneric_DisplayCommandGroup);
			grpAttachLight.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(grp_ExecuteCommand);
			grpAttachLight.TrackCommandBarControl += new TrackCommandBarControlEventHandler(grp_TrackCommandBarControl);

			m_timer = new System.Windows.Forms.Timer();
			m_timer.Tick += new EventHandler(m_timer_Tick);
			// A highlighted target is cleared one second (1000 ms) after the last hover change.
			m_timer.Interval = 1000;
		}


		/// <summary>
		/// Detaches the selected objects.
		/// </summary>
		private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			switch (e.Id)
			{
				case "DetachObject":
					DetachHandler.DoDetach(Selection.SelectedObjects.ToArray());
					break;
			}
		}

		private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			if (Project.ActiveProject == null)
				return;

			switch (e.Id)
			{
				case "DetachObject":
					foreach (var selObj in Selection.SelectedObjects)
					{
						// If any selected object is not attached, the method returns before
						// setting Enabled, so Detach is offered only when every selected object is
						// attached.
						if (!AttachHandler.IsAttached(selObj))
							return;
					}
					// An empty selection skips the loop, so this count check is what keeps Detach
					// off with nothing selected.
					e.Enabled = Selection.SelectedObjects.Count > 0;
					break;
			}
		}

		private static GraphicComponent[] GetGCAttachTargets(ProjectObject selItem)
		{
			var ret = new List<GraphicComponent>();

			Station station = Station.ActiveStation;
			if (station == null || AttachHandler.IsAttached(selItem))
				return ret.ToArray();

			// Add local candidates
			foreach (var gc in station.GraphicComponents.Descendants(g => g.ChildInstances))
			{
				if (gc != selItem && !(gc is SmartComponent) && gc.UIVisible && AttachHandler.CanAttach(selItem, gc))
				{
					ret.Add(gc);
				}
			}

			// Get the conveyor object sources for the selected item
			var cnvObjSources = GetCnvObjSources(selItem as RsWorkObject);

			// Get the conveyor objects that are visible on all conveyors found in the sources
			var validTargets = cnvObjSources
				.Select(s => (Conveyor)s.Parent)
				.Distinct()
				.SelectMany(c => c.ConveyorObjects)
				.Select(o => o.Workpiece)
				.ToList();

			// Get the conveyor prototypes for all sources and add their gc to the exclusion list
			foreach (var prototype in cnvObjSources.SelectMany(s => s.ConveyorObjectPrototypes))
			{
				validTargets.Add(prototype.GraphicComponent);
			}

			// Workpieces already on the task's conveyors and the prototypes' own components are
			// excluded here. The prototypes are offered as conveyor targets in the work object
			// group instead.
			return ret.Except(validTargets).ToArray();
		}

		private static GraphicComponent[] GetSCAttachTargets(ProjectObject selItem)
		{
			var ret = new List<GraphicComponent>();

			if (selItem == null || AttachHandler.IsAttached(selItem))
				return ret.ToArray();

			// Static targets are limited to siblings in the selected item's own component host. An
			// item without such a host gets none.
			var gcHost = selItem.Parent as IHasGraphicComponents;

			// see if this item has a GC parent
			if (gcHost == null)
				return ret.ToArray();

			// this valid only inside a host
			foreach (GraphicComponent gc in gcHost.GraphicComponents)
			{
				// SmartComponents are listed even when hidden in the UI. Other components must be
				// visible.
				if (gc is SmartComponent || gc.UIVisible)
				{
					if (gc != selItem && AttachHandler.CanAttach(selItem, gc))
						ret.Add(gc);
				}
			}

			return ret.ToArray();
		}
		private static Mechanism[] GetMechanismAttachTargets(ProjectObject selItem)
		{
			// Make sure Station is OK
			Station current = Station.ActiveStation;
			if (current == null)
				return null;

			// List to contain list
			var mechs = new List<Mechanism>();

			//Iterate through all graphic mechanisms in the station.
			IEnumerable<GraphicComponent> gcs = current.FindGraphicComponentsByType(typeof(Mechanism));
			foreach (Mechanism mech in gcs)
			{
				//Only show mechanisms the selected item can be attached to.
				if (mech != selItem && AttachHandler.CanAttach(selItem, mech))
					mechs.Add(mech);
			}

			return mechs.ToArray();
		}
		private static Frame[] GetFrameAttachTargets(ProjectObject selItem)
		{
			// Make sure Station is OK
			Station current = Station.ActiveStation;
			if (current == null)
				return null;

			// Only plain frames are offered. Other frame types are filtered out by FrameType.
			return current.Descendants(false)
				.OfType<Frame>()
				.Where(f => f.FrameType == FrameType.Frame && f != selItem && AttachHandler.CanAttach(selItem, f))
				.ToArray();
		}

		private static ConveyorObjectSource[] GetCnvObjSources(RsWorkObject wobjChild)
		{
			if (AttachHandler.IsAttached(wobjChild))
				return new ConveyorObjectSource[] { };

			// Only work objects that sit directly under a task can see that task's conveyors. A
			// null or other object gives an empty array.
			RsTask task = wobjChild?.Parent as RsTask;
			if (task == null)
				return new ConveyorObjectSource[] { };

			var conveyors = new List<Conveyor>();

			var cnvConns = RsIrc5Controller.FindMechanicalUnitsByTask(task)
				.Select(mu => mu.GetConveyorConnection())
				.Where(c => c != null);
			foreach (var conn in cnvConns)
			{
				conveyors.Add((Conveyor)conn.Parent);
			}

			// Several mechanical units can share one conveyor, so conveyors are made distinct
			// before their object sources are taken.
			return conveyors
				.Distinct()
				.Select(c => c.Layout.ObjectSource).ToArray();
		}


		private static void AddItems(
			DisplayCommandGroupEventArgs e,
			Dictionary<object, string> attachTargets)
		{
			// Items are sorted by display text, and the tag carries the target object back to the
			// execute handler.
			foreach (KeyValuePair<object, string> pair in attachTargets.OrderBy(kv => kv.Value))
			{
				e.AddItem(pair.Value, pair.Key);
			}
		}


		private static void grpAttachGeneric_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
		{
			// All attach groups require an active station and a selection made of one single
			// runtime type. Mixed selections get no attach items at all.
			if (!ValidSelection(Station.ActiveStation))
				return;

			IEnumerable<ProjectObject> validTargets = null;
			foreach (object selObj in Selection.SelectedObjects)
			{
				var selItem = selObj as ProjectObject;

				// One attached or excluded object hides the whole group for the selection. It is
				// not just skipped.
				if (AttachHandler.IsAttached(selItem))
					return;

				// do not display attach from frames that are owned by the tool
				if (selItem is Frame && IsFrameOwnedByTool((Frame)selItem))
					return;

				// Don't include light sources
				if (selItem is Light light && (light.Type == LightType.Direct || light.Type == LightType.Point))
					return;

				var curSelItems = new List<ProjectObject>();

				// These calls return null only when there is no active station, and ValidSelection
				// has already ruled that out, so AddRange never gets null here.
				curSelItems.AddRange(GetMechanismAttachTargets(selItem));
				curSelItems.AddRange(GetGCAttachTargets(selItem));
				curSelItems.AddRange(GetSCAttachTargets(selItem));
				curSelItems.AddRange(GetFrameAttachTargets(selItem));
				if (validTargets == null)
				{
					validTargets = curSelItems;
				}
				else
				{
					// Each further selected object narrows the list to targets every object so far
					// can attach to. The first object seeds the list, so with one object selected
					// its targets are used as they are.
					validTargets = validTargets.Intersect(curSelItems);
				}
			}

			// Distinct is needed because the same object can come from more than one target query
			// (a mechanism is also a graphic component), and ToDictionary throws on a duplicate
			// key.
			var attachTargets = validTargets.Distinct().ToDictionary(o => (object)o, GetDisplayString);

			AddItems(e, attachTargets); //Static Command Group
		}

		private static string GetDisplayString(ProjectObject o)
		{
			// differentiate mechanism in different tasks
			if ((o as Mechanism)?.Task != null)
			{
				// The task name is appended so that same-named mechanisms in different tasks stay
				// distinguishable in the menu.
				return o + " " + (o as Mechanism).Task.Name;
			}
			else
			{
				return o.ToString();
			}
		}

		private static void grpAttachWobj_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
		{
			Station station = Station.ActiveStation;
			if (!ValidSelection(station))
				return;

			if (!Selection.SelectedObjects.Any(o => o is RsWorkObject))
				return;

			Dictionary<object, string> attachTargets = null;
			// Starts with the selection itself so that the selected objects never show up as
			// targets of their own attach command.
			var displayCommands = new List<object>(Selection.SelectedObjects.ToArray());
			foreach (RsWorkObject wobjChild in Selection.SelectedObjects.OfType<RsWorkObject>())
			{
				// The default work object cannot be attached, and having it in the selection hides
				// the whole group.
				if (wobjChild.Name == "wobj0")
					return;

				var validMechTargets = GetMechanismAttachTargets(wobjChild);
				var cnvObjSources = GetCnvObjSources(wobjChild);
				var validGCTargets = GetGCAttachTargets(wobjChild);
				var validCnvTargets = cnvObjSources
					.SelectMany(s => s.ConveyorObjectPrototypes)
					.Where(p => p.ConveyorObject != null);

				// Create the list of all targets which is initially empty. Then fill it with
				// potential mechtargets, GC and conveyors. Then remove commands for objects
				// not existing in all targetlists.
				if (attachTargets == null)
				{
					attachTargets = new Dictionary<object, string>();
					foreach (var mech in validMechTargets.Where(mech => !attachTargets.ContainsKey(mech)))
					{
						// differentiate mechanism in different tasks
						string displayCommand = (mech.Task != null)
							? mech.Name + " " + mech.Task.Name
							: mech.Name;
						attachTargets.Add(mech, displayCommand);
					}
					foreach (var proto in validCnvTargets)
					{
						// The pitch is stored in SI units and converted to the active length unit
						// only for display.
						string displayCommand = string.Format("{0} [{1}]", proto.GraphicComponent.Name, ABB.Robotics.RobotStudio.Quantity.Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(proto.Pitch));
						attachTargets.Add(proto, displayCommand);
					}
					foreach (var gc in validGCTargets.Where(gc => !attachTargets.ContainsKey(gc)))
					{
						attachTargets.Add(gc, gc.Name);
					}
				}
				else
				{
					// any attach target missing from current list will be removed from the list
					IEnumerable<object> curTargetList = new List<object>(validMechTargets)
						.Concat(validGCTargets)
						.Concat(validCnvTargets);

					foreach (KeyValuePair<object, string> kv in attachTargets)
					{
						// Later work objects do not shrink the dictionary. Keys missing from their
						// target lists are queued in displayCommands and removed after the loop,
						// because removing while enumerating attachTargets would throw.
						if (curTargetList.Contains(kv.Key) == false && displayCommands.Contains(kv.Key) == false)
							displayCommands.Add(kv.Key);
					}
				}
			}

			// Get all sources and layouts
			var tracks = new Dictionary<Conveyor, Dictionary<object, string>>();
			// Prototypes are added to displayCommands so they drop out of the main list and show
			// only under their conveyor's header; those already queued for removal show nowhere.
			// This loop must run before the removal loop below.
			foreach (var wp in attachTargets.Where(o => o.Key is ConveyorObjectPrototype && !displayCommands.Contains(o.Key)))
			{
				displayCommands.Add(wp.Key);
				var wPiece = (ConveyorObjectPrototype)wp.Key;
				// Assumes a prototype's parent's parent is its Conveyor, the same layout chain
				// that GetCnvObjSources follows through Layout.ObjectSource.
				var cnv = (Conveyor)wPiece.Parent.Parent;
				if (!tracks.ContainsKey(cnv))
					tracks[cnv] = new Dictionary<object, string>();
				tracks[cnv].Add(wPiece, wp.Value);
			}

			// All commands no longer on the target list will be removed from main (non headed) command
			foreach (object command in displayCommands)
			{
				attachTargets.Remove(command);
			}

			// The station header is only needed to set the main items apart when conveyor groups
			// follow. With no conveyors, or no main items left, the list goes without it.
			if (tracks.Count > 0 && attachTargets.Count > 0)
				e.AddHeader(station.Name); // MAIN
			AddItems(e, attachTargets); // Static Command Group MAIN

			// Add all conveyor related
			foreach (var track in tracks)
			{
				e.AddHeader(track.Key.Name);
				AddItems(e, track.Value);
			}
		}

		private static bool IsFrameOwnedByTool(Frame frame)
		{
			if (frame == null)
				return false;

			var parent = frame.Parent;
			while (parent != null)
			{
				// A frame anywhere below a serial-device mechanism counts as owned by the tool,
				// however deep it is nested.
				if (parent is Mechanism && (parent as Mechanism).MechanismType == MechanismType.SerialDevice)
					return true;
				parent = parent.Parent;
			}

			return false;

		}

		private static void grp_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
		{
			if (Station.ActiveStation == null)
				return;

			// The chosen menu item's tag is the target object or prototype that was stored by
			// AddItems.
			AttachHandler.DoAttach(Selection.SelectedObjects.ToArray(), e.Tag, false);
		}

		/// <summary>
		/// Each hover first clears the previous highlight and restarts the timer, so at most one
		/// object is highlighted at a time.
		/// </summary>
		private static void grp_TrackCommandBarControl(object sender, TrackCommandBarControlEventArgs e)
		{
			(_highlightedObject as GraphicComponent)?.Highlight(false);
			(_highlightedObject as Frame)?.ResetHighlight();
			_highlightedObject = null;

			m_timer.Stop();
			_highlightedObject = e.Tag as ProjectObject;

			if (_highlightedObject == null)
				return;

			(_highlightedObject as GraphicComponent)?.Highlight(true);
			(_highlightedObject as Frame)?.Highlight();

			m_timer.Start();
		}

		private static void m_timer_Tick(object sender, EventArgs e)
		{
			// Stopped first so the tick acts once, making the highlight a one-shot.
			m_timer.Stop();
			(_highlightedObject as GraphicComponent)?.Highlight(false);
			(_highlightedObject as Frame)?.ResetHighlight();
			_highlightedObject = null;
		}

		private static bool ValidSelection(Station station)
		{
			if (station == null || Selection.SelectedObjects.Count == 0)
				return false;

			Type t = null;
			foreach (Type type in Selection.SelectedObjects.Select(obj => obj.GetType()))
			{
				// The first type seen sets the reference. Any later object of another exact type,
				// including a subclass, makes the selection invalid.
				if (t == null)
					t = type;
				else
					if (t != type)
					return false;
			}
			return true;
		}

	}
}
