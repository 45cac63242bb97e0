using System;
using System.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

using RobotStudio.API.Internal;

namespace ValleTia.StationLogic {
    /// <summary>
    /// Public interface so programmers can manage items in scope
    /// </summary>
    public static class NamingManager {
        #region Data members

        /// <summary>
        /// Maps a base name to the last sequence number handed out for it. After the first
        /// collision, later calls only increment this counter and no longer look at the existing
        /// names.
        /// </summary>
        static Hashtable m_baseNameTable;
        const string SEPARATOR = "_";
        const int SEQUENCE_NUMBER_INIT_VALUE = 1;
        /// <summary>
        /// The key is the type name, the separator and the default name. The value is the next
        /// sequence number to hand out, not the last one used.
        /// </summary>
        static Hashtable m_TypeToUniqueNameTable;

        #endregion

        #region Constructors

        static NamingManager() {
            m_baseNameTable = new Hashtable();
            m_TypeToUniqueNameTable = new Hashtable();
            // Both tables are static and outlive a project, so they are emptied when the active
            // project changes. Otherwise numbering would continue from an unrelated station.
            Project.ActiveProjectChanged += new EventHandler(Project_ActiveProjectChanged);
        }

        /// <summary>
        /// Higher layer than GETUI. Ensures that the naming manager references
        /// are cleared if the project get cleared away.
        /// </summary>
        private static void Project_ActiveProjectChanged(object sender, EventArgs e) {
            m_baseNameTable.Clear();
            m_TypeToUniqueNameTable.Clear();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Gets a unique name based on a string and the type of the object
        /// It also modify the database to ensure that next time a unique name is asked for, this 
        /// proposed name is already reserved.
        /// </summary>
        /// <param name="basename">Name to base the unique name on</param>
        /// <param name="uniqueInScope">The object the name should unique in that scope.</param>
        /// <param name="type">The object's type, to check for uniqueness within the same type.</param>
        /// <returns>A unique name a member of basName</returns>
        public static string GetUniqueNameFromBaseName(string basename, Type type, object uniqueInScope) {

            // Is there any objects with the same basename?
            if (m_baseNameTable[basename] == null) {
                // Get the existing name of the classof this object within the scope
                StringCollection existingNames = GetExistingNames(type, uniqueInScope);

                // Always use the basename if not already used. No number added
                if (!existingNames.Contains(basename)) {
                    // Nothing is recorded when the plain base name is free. A second call with the
                    // same base name in the same scope therefore returns the base name again
                    // unless an object has been given that name in the meantime.
                    return basename;
                }

                // Ok. Free name not found. Just append counter as matching name not found.
                for (int i = SEQUENCE_NUMBER_INIT_VALUE + 1; true; i++) {
                    // The loop has no upper bound. It ends because the existing-name collection is
                    // finite.
                    string uniqueName = basename + SEPARATOR + i.ToString();
                    if (!existingNames.Contains(uniqueName)) {
                        // Set the counter in to database so next time a new search start from here
                        m_baseNameTable.Add(basename, i);
                        return uniqueName;
                    }
                }
            }
            else {
                // Some objects have been named with this basename.
                // Set to a value to the basename and use that as start index for search routine
                int seqNo = (int)m_baseNameTable[basename];
                // Only the stored counter is used here, so a name created outside this manager
                // with the same suffix can still collide. Each call advances the counter even if
                // the caller never uses the name.
                seqNo++;
                string uniqueName = basename + SEPARATOR + seqNo.ToString();
                m_baseNameTable[basename] = seqNo;
                return uniqueName;
            }
        }
        /// <summary>
        /// Returns a default name for a type and DisplayName for each type.
        /// </summary>
        /// <param name="type">Name for that type</param>
        /// <returns>Default name for a type and DisplayName for each type.</returns>
        public static string GetDefaultNameForType(Type type) {
            return APIHelper.GetTypeDisplayName(type);
        }
        /// <summary>
        /// Gets a unique name for a type within a scope. The name is based on the default name for that typ
        /// </summary>
        /// <param name="type">Name for that type</param>
        /// <param name="uniqueInScope">The object the name should unique in that scope.</param>
        /// <returns>Unique name for a type within a scope.</returns>
        public static string GetUniqueNameForType(Type type, object uniqueInScope) {
            string defaultname = GetDefaultNameForType(type);
            string retVal = defaultname;

            // Some types does not have default names so default names should not be handled for
            // these. Concrete templates by example
            if (defaultname.Length > 0) {
                // The key contains the type as well as its display name, so two types that share a
                // display name still keep separate counters.
                string key = type.ToString() + SEPARATOR + defaultname;
                if (m_TypeToUniqueNameTable[key] == null) {
                    // This is the first time as this type is asking for a unique name. 
                    StringCollection existingNames = GetExistingNames(type, uniqueInScope);

                    // Unlike GetUniqueNameFromBaseName, numbering starts at 1 and the bare default
                    // name is never returned. For example, with "Target_1" present, the result is
                    // "Target_2" and 3 is stored.
                    for (int seqNumber = SEQUENCE_NUMBER_INIT_VALUE; true; seqNumber++) {
                        retVal = defaultname + SEPARATOR + seqNumber.ToString();
                        if (!existingNames.Contains(retVal)) {
                            // Storing seqNumber + 1 keeps the invariant that the table holds the
                            // next number to give out.
                            m_TypeToUniqueNameTable.Add(key, seqNumber + 1);
                            break;
                        }
                    }
                }
                else {
                    // This is a type I already have provided a default name for, just increment the base number in the integer
                    // and create that as a name.
                    int seqNumber = (int)m_TypeToUniqueNameTable[key];
                    retVal = defaultname + SEPARATOR + seqNumber.ToString();
                    // The name uses the stored number and then the table is advanced. If 4 is
                    // stored, the result is "X_4" and 5 is stored.
                    m_TypeToUniqueNameTable[key] = ++seqNumber;
                }
            }
            else {
                // Reached only when the type's display name is empty. Callers must catch this or
                // check GetDefaultNameForType first.
                throw new ArgumentException("No default name exists for type " + type.ToString() + ". Use SetDefaultNameForType(type, name)");
            }
            return retVal;
        }

        /// <summary>
        /// Make the naming manager forget that the last name 
        /// given was true. For example, if you have:
        /// A_1 B_1
        /// You will henceforth get  A_2  B_2
        /// If you wish to get A_1 again, call UndoGetUniqueNameForType
        /// </summary>
        /// <param name="type">The type of object you last received a name for.</param>
        public static void UndoGetUniqueNameForType(Type type) {
            string defaultname = GetDefaultNameForType(type);

            // Some types does not have default names so default names should not be handled for
            // these. Concrete templates by example
            if (defaultname.Length == 0) {
                // Types without a default name never got a table entry, so there is nothing to
                // undo.
                return;
            }

            string key = type.ToString() + SEPARATOR + defaultname;

            if (null != m_TypeToUniqueNameTable[key]) {
                // The number stored in the table is what number
                // you will get the next time you ask.
                int seqNumber = (int)m_TypeToUniqueNameTable[key];
                // Keeps the stored next number at 1 or above. Repeated undos stop at "X_1" instead
                // of going to 0 or below.
                if (seqNumber > SEQUENCE_NUMBER_INIT_VALUE) {
                    // The lowest number we should assign is 1.
                    m_TypeToUniqueNameTable[key] = --seqNumber;
                }
            }
        }

        /// <summary>
        /// Returns  all known names of the  current project in a specific scope
        /// </summary>
        /// <param name="scope">The scope to search visible names</param>
        /// <param name="type">Type of the object to get existing names of</param>
        /// <returns>A list of all known objects in the current project.</returns>
        static StringCollection GetExistingNames(Type type, object scope) {
            // Names are compared exactly and are case-sensitive, because StringCollection.Contains
            // uses ordinal equality.
            StringCollection retVal = new StringCollection();

            // "scope" is the parent.
            if (scope is ProjectObject && scope.GetType() == type) {
                // The scope object itself counts only when its type matches exactly. Its children
                // count when they are assignable to the type, so subclasses are included.
                retVal.Add(((ProjectObject)scope).Name);
            }

            // A scope that is not a ProjectObject gives an empty collection, so every candidate
            // name counts as free.
            if (scope is ProjectObject) {
                retVal.AddRange((from po in ((ProjectObject)scope).Children
                                 where type.IsAssignableFrom(po.GetType())
                                 select po.Name).ToArray());
            }
            return retVal;
        }
        /// <summary>
        /// The dictionary keys must be lower-case, because every argument value is lowered before
        /// lookup. Mixed-case keys never match. Replacement values are written unchanged.
        /// </summary>
        public static void UpdateAllMoveInstructions(RsTask task, System.Collections.Generic.Dictionary<string, string> oldNewNames) {
            // Loop all move instructions in all path procedures of the RsTask, change target robtarget when target robtarget is changed.
            foreach (RsPathProcedure theRoutine in task.PathProcedures) {
                foreach (RsInstruction ri in theRoutine.Instructions) {
                    RsMoveInstruction moveInstruction = ri as RsMoveInstruction;
                    if (moveInstruction != null) {
                        RsInstructionArgument toPointArgument = moveInstruction.GetToPointArgument();
                        if (toPointArgument != null)
                        {
                            // The circular point is checked only when a to-point exists. An
                            // instruction with a joint-position target only has its joint argument
                            // and via point updated.
                            string lowerName = toPointArgument.Value.ToLowerInvariant();
                            string newName;
                            if (oldNewNames.TryGetValue(lowerName, out newName)) {
                                toPointArgument.Value = newName;
                            }

                            RsInstructionArgument cirPointArgument = moveInstruction.GetCirPointArgument();
                            if (cirPointArgument != null)
                            {
                                string cirLowerName = cirPointArgument.Value.ToLowerInvariant();
                                string cirNewName;
                                if (oldNewNames.TryGetValue(cirLowerName, out cirNewName))
                                {
                                    cirPointArgument.Value = cirNewName;
                                }

                            }
                        }
                        else {
                            // It could be joint movement
                            RsInstructionArgument toJointPosArgument = moveInstruction.GetToJointPosArgument();
                            if (toJointPosArgument != null)
                            {
                                string lowerName = toJointPosArgument.Value.ToLowerInvariant();
                                string newName;
                                if (oldNewNames.TryGetValue(lowerName, out newName))
                                {
                                    toJointPosArgument.Value = newName;
                                }

                            }
                        }
                        // The via point is checked for every move instruction, whichever target
                        // branch ran above.
                        RsInstructionArgument viaPointArgument = moveInstruction.GetViaPointArgument();
                        if (viaPointArgument != null) {
                            string lowerName = viaPointArgument.Value.ToLowerInvariant();
                            string newName;
                            if (oldNewNames.TryGetValue(lowerName, out newName)) {
                                viaPointArgument.Value = newName;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing for a joint target whose parent is not a task. Only procedures of that same
        /// task are searched.
        /// </summary>
        public static void UpdateAllMoveInstructions(RsJointTarget jointTarget, string newName) {
            RsTask task = jointTarget.Parent as RsTask;
            if (task == null) {
                return;
            }
            // Loop all move instructions in all path procedures of the RsTask, change target robtarget when target robtarget is changed.
            foreach (RsPathProcedure pathProcedure in task.PathProcedures) {
                foreach (RsInstruction instruction in pathProcedure.Instructions) {
                    RsMoveInstruction moveInstruction = instruction as RsMoveInstruction;
                    if (moveInstruction != null) {
                        // The via point is checked only when the joint-position argument is
                        // missing or refers to something else. An instruction whose to-argument
                        // matches keeps its via point as it is.
                        RsInstructionArgument toPointArgument = moveInstruction.GetToJointPosArgument();
                        if (toPointArgument != null
                            && (task.FindDataDeclarationFromModuleScope(toPointArgument.Value, pathProcedure.ModuleName) as RsJointTarget) == jointTarget) {
                            toPointArgument.Value = newName;
                        }
                        else {
                            toPointArgument = moveInstruction.GetViaPointArgument();
                            if (toPointArgument != null) {
                                RsJointTarget jt = task.FindDataDeclarationFromModuleScope(toPointArgument.Value, pathProcedure.ModuleName) as RsJointTarget;
                                if (jt == jointTarget) {
                                    toPointArgument.Value = newName;
                                }
                            }
                        }
                    }
                }
            }
        }
        public static void UpdateAllMoveInstructions(RsRobTarget rt, string newName) {
            RsTask task = rt.Parent as RsTask;
            if (task == null) {
                return;
            }

            // Loop all move instructions in all path procedures of the task, change target robtarget when target robtarget is changed.
            foreach (RsPathProcedure pathProcedure in task.PathProcedures) {
                foreach (RsInstruction instruction in pathProcedure.Instructions) {
                    RsMoveInstruction moveInstruction = instruction as RsMoveInstruction;
                    if (moveInstruction != null) {
                        // Update To points that are the target of the renamed robtarget
                        RsInstructionArgument toPointArgument = moveInstruction.GetToPointArgument();
                        if (toPointArgument != null
                            && (task.FindDataDeclarationFromModuleScope(toPointArgument.Value, pathProcedure.ModuleName) as RsRobTarget) == rt) {
                            toPointArgument.Value = newName;
                        }
                        else {
                            // Then update also the Circlular points
                            RsInstructionArgument circularPointArgument = moveInstruction.GetCirPointArgument();
                            if (circularPointArgument != null) {
                                RsRobTarget robtarget = task.FindDataDeclarationFromModuleScope(circularPointArgument.Value, pathProcedure.ModuleName) as RsRobTarget;
                                if (robtarget == rt) {
                                    circularPointArgument.Value = newName;
                                }
                            }
                            // Then update also the Via points
                            RsInstructionArgument viaPointArgument = moveInstruction.GetViaPointArgument();
                            if (viaPointArgument != null) {
                                RsRobTarget robtarget = task.FindDataDeclarationFromModuleScope(viaPointArgument.Value, pathProcedure.ModuleName) as RsRobTarget;
                                if (robtarget == rt) {
                                    viaPointArgument.Value = newName;
                                }
                            }
                        }
                    }
                }
            }
        }
        public static void UpdateAllMoveInstructionsWobjChanged(RsTask task, RsRobTarget matchRobtarget, string matchOldWobjName, string newWobjName) {
            if (task == null) {
                return;
            }
            // Any open undo step is closed first so the changes below are grouped by
            // AppendToUndoStep.
            bool inUndoStep = Project.UndoContext.IsInUndoStep;
            if (inUndoStep) {
                Project.UndoContext.EndUndoStep();
            }
            // The step is closed below only when none was open on entry. When one was open, the
            // step started here stays open for the caller to close.
            Project.UndoContext.AppendToUndoStep(null);

            // Loop all move instructions in all path procedures of the RsTask, 
            foreach (RsPathProcedure pathProcedure in task.PathProcedures) {
                foreach (RsInstruction instruction in pathProcedure.Instructions) {
                    RsMoveInstruction moveInstruction = instruction as RsMoveInstruction;
                    if (moveInstruction != null) {

                        // Update To points that are the target of the renamed robtarget
                        RsInstructionArgument toPointArgument = moveInstruction.GetToPointArgument();
                        if (toPointArgument != null) {
                            RsRobTarget toRobtarget = task.FindDataDeclarationFromModuleScope(toPointArgument.Value, pathProcedure.ModuleName) as RsRobTarget;
                            // Only instructions whose to-point resolves to the given robtarget are
                            // touched. Circular and via points do not affect the work object.
                            if (toRobtarget != null && toRobtarget == matchRobtarget) {
                                // Change the Wobj accordingly
                                RsInstructionArgument wobjArgument = moveInstruction.GetWObjArgument();
                                if (wobjArgument != null) {
                                    // Only change the argument if it was passive, or if the WObj still is the one we expect. The user may have changed the WObj between we saved the old WObj name and we got here.
                                    if (!wobjArgument.Enabled || string.Compare(wobjArgument.Value, matchOldWobjName, true) == 0) {
                                        wobjArgument.Value = newWobjName;
                                        wobjArgument.Enabled = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (!inUndoStep) {
                Project.UndoContext.EndUndoStep();
            }
        }
        public static void UpdateAllMoveInstructions(RsToolData tooldata, string newName) {
            RsTask task = tooldata.Parent as RsTask;
            if (task == null) {
                return;
            }

            // Loop all move instructions in all path procedures of the RsTask, change to match tooldata name.
            foreach (RsPathProcedure pathProcedure in task.PathProcedures) {
                foreach (RsInstruction instruction in pathProcedure.Instructions) {
                    RsMoveInstruction moveInstruction = instruction as RsMoveInstruction;
                    if (moveInstruction != null) {
                        RsInstructionArgument toolArgument = moveInstruction.GetToolArgument();
                        if (toolArgument != null) {
                            // Only tool arguments that resolve, within the procedure's module
                            // scope, to this exact declaration are renamed.
                            RsToolData td = task.FindDataDeclarationFromModuleScope(toolArgument.Value, pathProcedure.ModuleName) as RsToolData;
                            if (td == tooldata) {
                                toolArgument.Value = newName;
                            }
                        }
                    }
                }
            }
        }
        public static void UpdateAllMoveInstructions(RsWorkObject wobj, string newName) {
            RsTask task = wobj.Parent as RsTask;
            if (task == null) {
                return;
            }

            // Loop all move instructions in all path procedures of the RsTask, change to match wobj name.
            foreach (RsPathProcedure pathProcedure in task.PathProcedures) {
                foreach (RsInstruction instruction in pathProcedure.Instructions) {
                    RsMoveInstruction moveInstruction = instruction as RsMoveInstruction;
                    if (moveInstruction != null) {
                        RsInstructionArgument wobjArgument = moveInstruction.GetWObjArgument();
                        if (wobjArgument != null) {
                            // Only work object arguments that resolve, within the procedure's
                            // module scope, to this exact declaration are renamed.
                            RsWorkObject wo = task.FindDataDeclarationFromModuleScope(wobjArgument.Value, pathProcedure.ModuleName) as RsWorkObject;
                            if (wo == wobj) {
                                wobjArgument.Value = newName;
                            }
                        }
                    }
                }
            }
        }
        public static void UpdateAllPathCalls(RsPathProcedure renamedPath, string newName) {
            RsTask task = renamedPath.Parent as RsTask;
            if (task == null) {
                return;
            }
            // Loop all path call instructions in all path procedures of the RsTask and update references.
            foreach (RsPathProcedure rp in task.PathProcedures) {
                // The match uses the path's current name, ignoring case, so this must run before
                // the path itself is renamed. ToArray takes a snapshot before the names change.
                foreach (RsPathCallInstruction pathInstruction in rp.Instructions.OfType<RsPathCallInstruction>().Where(instr => instr.Name.Equals(renamedPath.Name, StringComparison.OrdinalIgnoreCase)).ToArray()) {
                    pathInstruction.Name = newName;
                }
            }
        }
        /// <summary>
        /// Validate the name. If the names contain illegal characters, return false
        /// </summary>
        /// <param name="systemName">systemName</param>
        /// <returns>false, if invalid system name</returns>
        public static bool IsValidSystemName(string systemName) {
            // Names of 1 to 260 characters are allowed. A null string throws here instead of
            // returning false.
            if (systemName.Length < 1 || systemName.Length > 260) {
                return false;
            }
            //Match a string containing character other than ( letter underscore dot digits)
            Match controlmatch = Regex.Match(systemName, @"[^a-zA-Z_0-9.]");
            if (controlmatch.Success) {
                return false;
            }
            else if (systemName.StartsWith("_") || systemName.StartsWith(".")) {
                return false;
            }
            else if (systemName.EndsWith("_") || systemName.EndsWith(".")) {
                return false;
            }
            return true;
        }
        #endregion
    }
}
