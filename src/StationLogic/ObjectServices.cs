using System.Windows.Media.Media3D;

using ABB.Robotics;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;

namespace ValleTia.StationLogic {
    public static class ObjectServices {
        /// <summary>
        /// Returns true, if the given object is somewhere in the library station
        /// </summary>
        /// <param name="o">any object</param>
        /// <returns>true, if the given object is somewhere in the library station</returns>
        public static bool IsLibraryChild(object o) {
            // The walk starts at the parent, so a library root on its own gives false. A
            // non-ProjectObject gives false.
            for (ProjectObject po = o is ProjectObject ? ((ProjectObject)o).Parent : null; po != null; po = po.Parent) {
                if (po is GraphicComponent && ((GraphicComponent)po).Library != null) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true, if the given object is the library station, or somewhere in the library station
        /// </summary>
        /// <param name="o">any object</param>
        /// <returns>true, if the given object is the library station, or somewhere in the library station</returns>
        public static bool IsLibraryOrChild(object o) {
            // The walk starts at the object itself, so the library component itself also gives
            // true.
            for (ProjectObject po = o as ProjectObject; po != null; po = po.Parent) {
                if (po is GraphicComponent && ((GraphicComponent)po).Library != null) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsMechanismChild(object o) {
            // Only ancestors are checked. The walk stops with false at the nearest
            // GraphicComponentGroup, so a mechanism above a group does not count.
            for (ProjectObject po = o is ProjectObject ? ((ProjectObject)o).Parent : null; po != null; po = po.Parent) {
                if (po is Mechanism) {
                    return true;
                }
                if (po is GraphicComponentGroup) {
                    return false;
                }
            }
            return false;
        }

        public static bool HasGeometry(GraphicComponent graphicComponent) {
            // A Part reports its own geometry. Any other component is searched recursively through
            // its child components.
            Part part = graphicComponent as Part;
            if (part != null) {
                return part.HasGeometry;
            }

            // This is not a part, so check children for parts.
            IHasGraphicComponents hasComps = graphicComponent as IHasGraphicComponents;
            foreach (GraphicComponent gc in hasComps.GraphicComponents) {
                if (HasGeometry(gc)) {
                    return true;
                }
            }
            return false;
        }
    }
}
