// Stand-in for the host's station objects: plain data holders, written from the add-in's calls.
// Adding a child sets its Parent.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    public interface IHasGraphicComponents
    {
        ChildCollection<GraphicComponent> GraphicComponents { get; }
    }

    public interface IAttachableChild
    {
    }

    public interface IHasTransform
    {
        Transform Transform { get; }
    }

    public class Transform
    {
        public Matrix4 Matrix { get; set; } = new Matrix4();
    }

    public interface IGfxObject
    {
        bool Visible { get; set; }
    }

    public static class GfxProperties
    {
        public static bool GetVisible(IGfxObject obj, bool inherited)
        {
            return obj.Visible;
        }
    }

    public interface IHasDynamicProperties
    {
        Dictionary<string, DynamicProperty> Properties { get; }
    }

    public class DynamicProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public interface IHasIOSignals
    {
        Dictionary<string, IOSignal> IOSignals { get; }
    }

    public class IOSignal
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public enum MechanismType
    {
        Robot,
        Tool,
        ExternalAxis,
        SerialDevice
    }

    public enum FrameType
    {
        Frame,
        Flange,
        ToolData
    }

    public enum LightType
    {
        Direct,
        Point,
        Spot
    }

    public enum GeoImportOptions
    {
        Default,
        AddLink
    }

    public class Station : Project, IHasGraphicComponents
    {
        public Station()
        {
            GraphicComponents = new ChildCollection<GraphicComponent>(this);
            Attachments = new ChildCollection<Attachment>(this);
        }

        public static Station ActiveStation => ActiveProject as Station;

        public ChildCollection<GraphicComponent> GraphicComponents { get; }
        public ChildCollection<Attachment> Attachments { get; }
        public ProjectDocumentCollection Documents { get; } = new ProjectDocumentCollection();
        public List<string> Views { get; } = new List<string>();
        public Dictionary<string, string> ReplacedFiles { get; } = new Dictionary<string, string>();
        public Mechanism ActiveMechanism { get; set; }

        public IEnumerable<GraphicComponent> FindGraphicComponentsByType(Type type)
        {
            return Descendants(false).OfType<GraphicComponent>().Where(type.IsInstanceOfType);
        }

        public Part ImportGeometryPart(string fileName, Vector3? position)
        {
            return GraphicComponent.ImportPart(GraphicComponents, fileName);
        }

        public void AddReplacedFile(string replacedPath, string fileName)
        {
            ReplacedFiles[replacedPath] = fileName;
        }

        /// <summary>
        /// Writes names, views and documents as plain XML and ignores copy, unlike RobotStudio,
        /// which saves the whole station to a station file.
        /// </summary>
        public void SaveCopyAs(string fileName, bool copy)
        {
            new XElement("Station", new XAttribute("name", Name ?? ""),
                GraphicComponents.Select(GraphicComponent.ToXml),
                Views.Select(v => new XElement("View", new XAttribute("caption", v))),
                Documents.Select(d => new XElement("Document", new XAttribute("name", d.Name), Convert.ToBase64String(d.Data))))
                .Save(fileName);
        }

        /// <summary>
        /// Reads a file written by SaveCopyAs and adds its components and documents here.
        /// </summary>
        public void LoadStation(string fileName, bool replace, string baseDirectory)
        {
            XElement root = XElement.Load(fileName);
            foreach (XElement elem in root.Elements("Component"))
                GraphicComponents.Add(GraphicComponent.FromXml(elem));
            foreach (XElement elem in root.Elements("Document"))
                Documents.Add(new ProjectDocument((string)elem.Attribute("name"), Convert.FromBase64String(elem.Value)));
        }
    }

    /// <summary>
    /// The documents of a station; each one added is logged for undo.
    /// </summary>
    public class ProjectDocumentCollection : Collection<ProjectDocument>
    {
        protected override void InsertItem(int index, ProjectDocument item)
        {
            base.InsertItem(index, item);
            Project.UndoContext.Log(() => Remove(item));
        }
    }

    public class GraphicComponent : ProjectObject, IAttachableChild, IHasTransform, IGfxObject
    {
        public const string InternetSourcePrefix = "online:";
        static readonly string[] s_geometryExtensions = { ".sat", ".stl", ".step", ".stp", ".iges", ".igs", ".jt", ".wrl", ".obj" };

        public GraphicComponentLibrary Library { get; set; }

        public virtual IEnumerable<GraphicComponent> ChildInstances => Enumerable.Empty<GraphicComponent>();
        public bool UIVisible { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string Source { get; set; }
        public object Tag { get; set; }
        public bool IsHighlighted { get; private set; }
        public Transform Transform { get; } = new Transform();

        public static bool CanImport(string fileName)
        {
            return s_geometryExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }

        public static bool IsStnDoc(string fileName)
        {
            return Path.GetExtension(fileName).ToLowerInvariant() == ".rsstn";
        }

        /// <summary>
        /// Only sets the flag, whereas RobotStudio also draws the component highlighted in the
        /// graphics view.
        /// </summary>
        public void Highlight(bool on)
        {
            IsHighlighted = on;
        }

        public void DisconnectFromLibrary()
        {
            GraphicComponentLibrary lib = Library;
            Library = null;
            Project.UndoContext.Log(() => Library = lib);
        }

        public GraphicComponent ImportGeometryPart(string fileName, bool useUnits)
        {
            IHasGraphicComponents host = this as IHasGraphicComponents;
            if (host == null)
                throw new InvalidOperationException(Name + " cannot hold components");
            if (IsStnDoc(fileName))
            {
                // A station file comes in as a station component holding its contents.
                var station = new Station { Name = Path.GetFileNameWithoutExtension(fileName) };
                station.LoadStation(fileName, false, Path.GetDirectoryName(fileName));
                host.GraphicComponents.Add(station);
                return station;
            }
            return ImportPart(host.GraphicComponents, fileName);
        }

        /// <summary>
        /// Only checks that the file exists and adds an empty Part named after it; no geometry is
        /// read, whereas RobotStudio loads the file's geometry.
        /// </summary>
        internal static Part ImportPart(ChildCollection<GraphicComponent> into, string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Geometry file not found", fileName);
            var part = new Part { Name = Path.GetFileNameWithoutExtension(fileName), HasGeometry = true };
            // A library file gives a component linked to its library.
            if (new[] { ".rslib", ".rlb" }.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
                part.Library = new GraphicComponentLibrary { Name = part.Name, RootComponent = part };
            into.Add(part);
            return part;
        }

        internal static XElement ToXml(GraphicComponent gc)
        {
            return new XElement("Component",
                new XAttribute("name", gc.Name ?? ""),
                new XAttribute("type", gc.GetType().Name),
                gc.Library != null ? new XAttribute("library", gc.Library.RelativeLocation ?? gc.Library.RootComponent.Name) : null,
                (gc as IHasGraphicComponents)?.GraphicComponents.Select(ToXml));
        }

        internal static GraphicComponent FromXml(XElement elem)
        {
            Type type = typeof(GraphicComponent).Assembly.GetType(typeof(GraphicComponent).Namespace + "." + (string)elem.Attribute("type"));
            var gc = (GraphicComponent)Activator.CreateInstance(type);
            gc.Name = (string)elem.Attribute("name");
            foreach (XElement child in elem.Elements("Component"))
                ((IHasGraphicComponents)gc).GraphicComponents.Add(FromXml(child));
            return gc;
        }
    }

    public class Part : GraphicComponent
    {
        public bool HasGeometry { get; set; }
        public DateTime SourceDateTime { get; set; }
    }

    public class GraphicComponentGroup : GraphicComponent, IHasGraphicComponents
    {
        public GraphicComponentGroup()
        {
            GraphicComponents = new ChildCollection<GraphicComponent>(this);
        }

        public ChildCollection<GraphicComponent> GraphicComponents { get; }
        public override IEnumerable<GraphicComponent> ChildInstances => GraphicComponents;
    }

    public class SmartComponent : GraphicComponent, IHasGraphicComponents, IHasDynamicProperties, IHasIOSignals
    {
        public SmartComponent()
        {
            GraphicComponents = new ChildCollection<GraphicComponent>(this);
        }

        public ChildCollection<GraphicComponent> GraphicComponents { get; }
        public override IEnumerable<GraphicComponent> ChildInstances => GraphicComponents;
        public Dictionary<string, DynamicProperty> Properties { get; } = new Dictionary<string, DynamicProperty>();
        public Dictionary<string, IOSignal> IOSignals { get; } = new Dictionary<string, IOSignal>();
    }

    public class Mechanism : GraphicComponent, IHasGraphicComponents
    {
        public Mechanism()
        {
            GraphicComponents = new ChildCollection<GraphicComponent>(this);
            Frames = new ChildCollection<Frame>(this);
        }

        public MechanismType MechanismType { get; set; }
        public RsTask Task { get; set; }
        public string ModelName { get; set; } = "";
        public double[] JointValues { get; set; } = new double[0];
        public ChildCollection<GraphicComponent> GraphicComponents { get; }
        public ChildCollection<Frame> Frames { get; }

        public Flange[] GetFlanges() => Children.OfType<Flange>().ToArray();
        public ToolDataInfo[] GetToolDataInfo() => Children.OfType<ToolDataInfo>().ToArray();
        public double[] GetJointValues() => (double[])JointValues.Clone();

        public Part ImportGeometryPart(string fileName, Vector3? position)
        {
            return ImportPart(GraphicComponents, fileName);
        }
    }

    /// <summary>
    /// A library file: its root component is the one the station holds.
    /// </summary>
    public class GraphicComponentLibrary : Project
    {
        public GraphicComponent RootComponent { get; set; }
        public string RelativeLocation { get; set; }

        /// <summary>
        /// Writes only the root component's XML tree, unlike RobotStudio, which saves a full
        /// library file.
        /// </summary>
        public override void SaveCopyAs(string fileName)
        {
            new XElement("Library", new XAttribute("name", RootComponent.Name ?? ""), GraphicComponent.ToXml(RootComponent))
                .Save(fileName);
        }
    }

    public class Frame : ProjectObject, IAttachableChild
    {
        public FrameType FrameType { get; set; }
        public bool UIVisible { get; set; } = true;
        public bool IsHighlighted { get; private set; }

        public void Highlight()
        {
            IsHighlighted = true;
        }

        public void ResetHighlight()
        {
            IsHighlighted = false;
        }
    }

    /// <summary>
    /// A flange of a mechanism; its frame is its child.
    /// </summary>
    public class Flange : ProjectObject
    {
        public Frame GetFrame() => Children.OfType<Frame>().FirstOrDefault();
    }

    /// <summary>
    /// A tool data of a tool; its frame is its child.
    /// </summary>
    public class ToolDataInfo : ProjectObject
    {
        public Frame GetFrame() => Children.OfType<Frame>().FirstOrDefault();
    }

    public class Light : ProjectObject, IAttachableChild
    {
        public LightType Type { get; set; }
    }

    public class Attachment : ProjectObject
    {
        public ProjectObject AttachmentParent { get; set; }
        public ProjectObject AttachmentChild { get; set; }
        public bool Mount { get; set; }
        public Matrix4 Offset { get; set; } = new Matrix4();
    }

    public class CollisionSet : ProjectObject
    {
        public CollisionObjectCollection FirstGroup { get; } = new CollisionObjectCollection();
        public CollisionObjectCollection SecondGroup { get; } = new CollisionObjectCollection();
    }

    public class CollisionObjectCollection : Collection<GraphicComponent>
    {
        public GraphicComponent[] ToArray() => this.ToList().ToArray();
    }

    public class Conveyor : ProjectObject
    {
        public Conveyor()
        {
            Layout = new ConveyorLayout(this);
            ConveyorObjects = new ChildCollection<ConveyorObject>(this);
        }

        public ConveyorLayout Layout { get; }
        public ChildCollection<ConveyorObject> ConveyorObjects { get; }
    }

    /// <summary>
    /// The layout of a conveyor: its object source and its connections are the conveyor's
    /// children.
    /// </summary>
    public class ConveyorLayout
    {
        readonly Conveyor m_conveyor;

        public ConveyorLayout(Conveyor conveyor)
        {
            m_conveyor = conveyor;
            ConveyorConnections = new ChildCollection<ConveyorConnection>(conveyor);
        }

        public ConveyorObjectSource ObjectSource => m_conveyor.Children.OfType<ConveyorObjectSource>().FirstOrDefault();
        public ChildCollection<ConveyorConnection> ConveyorConnections { get; }
    }

    public class ConveyorObject : ProjectObject
    {
        public GraphicComponent Workpiece { get; set; }
    }

    public class ConveyorObjectSource : ProjectObject
    {
        public ConveyorObjectSource()
        {
            ConveyorObjectPrototypes = new ChildCollection<ConveyorObjectPrototype>(this);
        }

        public ChildCollection<ConveyorObjectPrototype> ConveyorObjectPrototypes { get; }
    }

    public class ConveyorObjectPrototype : ProjectObject
    {
        public GraphicComponent GraphicComponent { get; set; }
        public ConveyorObject ConveyorObject { get; set; }
        /// <summary>Pitch in metres.</summary>
        public double Pitch { get; set; }
    }

    public class ConveyorConnection : ProjectObject
    {
    }

    /// <summary>
    /// The simulation recorder; the host's part sets the recording.
    /// </summary>
    public static class SimRecorder
    {
        public static SimRecording Recording { get; set; }

        public static SimRecording GetRecording() => Recording;

        public static void SaveRecording(SimRecording recording, Stream stream)
        {
            stream.Write(recording.Data, 0, recording.Data.Length);
        }

        public class SimRecording
        {
            public byte[] Data { get; set; } = new byte[0];
        }
    }
}
