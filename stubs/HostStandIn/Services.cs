// Stand-in for the host's helper services, persistence, controller connection, logging and
// documents: plain behaviour written from the add-in's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.RobApi;

namespace RobotStudio.API.Internal
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Each item, then depth-first everything below it.
        /// </summary>
        public static IEnumerable<T> Descendants<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            foreach (T item in items)
            {
                yield return item;
                foreach (T below in children(item).Descendants(children))
                    yield return below;
            }
        }
    }

    public static class APIHelper
    {
        /// <summary>
        /// The type's display name, empty for a type that has none.
        /// </summary>
        public static string GetTypeDisplayName(Type type)
        {
            var attr = (DisplayNameAttribute)Attribute.GetCustomAttribute(type, typeof(DisplayNameAttribute));
            return attr?.DisplayName ?? string.Empty;
        }
    }

    public static class ControllerHelper
    {
        public static RsTask[] GetTasksFromStation(Station station)
        {
            return station.Descendants(false).OfType<RsTask>().ToArray();
        }
    }

    public static class MoveElementServices
    {
        public static RsTask[] GetTasksFromStationAndControllers(Station station, bool includeOffline)
        {
            return ControllerHelper.GetTasksFromStation(station);
        }

        public static string GetFullTaskDisplayName(RsTask task)
        {
            return task.Parent is RsIrc5Controller ? task.Parent.Name + "/" + task.Name : task.Name;
        }
    }

    public static class StationsHelper
    {
        public static void SetRelativeLocation(GraphicComponentLibrary library, string location)
        {
            string old = library.RelativeLocation;
            library.RelativeLocation = location;
            Project.UndoContext.Log(() => library.RelativeLocation = old);
        }

        public static void ClearViews(Station station)
        {
            station.Views.Clear();
        }

        /// <summary>
        /// The caption is the only thing stored and the control is ignored, unlike RobotStudio,
        /// which saves the view shown in the graphic control.
        /// </summary>
        public static void SaveView(Station station, GraphicControl control, string caption)
        {
            station.Views.Add(caption);
        }
    }

    public static class FileServices
    {
        public static string FixFileName(string name, string replacement)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c.ToString(), replacement);
            return name;
        }
    }

    /// <summary>
    /// The host's install folders: HostFiles beside this assembly, or the folder that the
    /// HOST_STANDIN_FILES environment variable names.
    /// </summary>
    public static class ApiConfiguration
    {
        static string Root => System.Environment.GetEnvironmentVariable("HOST_STANDIN_FILES")
            ?? Path.Combine(Path.GetDirectoryName(typeof(ApiConfiguration).Assembly.Location), "HostFiles");

        public static string Bin32Directory => Path.Combine(Root, "Bin32");
        public static string BinDirectory => Path.Combine(Root, "Bin");
        public static string DataDirectory => Path.Combine(Root, "Data");
    }
}

namespace RobotStudio.API.Persistence
{
    public static class PimTypeManager
    {
        static readonly HashSet<Type> s_disabled = new HashSet<Type>();

        public static void EnableStreamType(Type type, bool enable)
        {
            if (enable)
                s_disabled.Remove(type);
            else
                s_disabled.Add(type);
        }

        public static bool IsStreamTypeEnabled(Type type) => !s_disabled.Contains(type);
    }

    public class AssetData
    {
    }

    public class GeoPart
    {
    }
}

namespace RobotStudio.Services.Controller
{
    public class ControllerConnection
    {
        public RobDataService RobData { get; } = new RobDataService();
        public IOService IO { get; } = new IOService();
    }
}

namespace RobotStudio.Services.RobApi
{
    /// <summary>
    /// The controller's persistent values by symbol; an unknown symbol throws.
    /// </summary>
    public class RobDataService
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public Task<string> GetValue(string symbol)
        {
            return Task.Run(() => Values[symbol]);
        }
    }

    /// <summary>
    /// The controller's signals by name; an unknown signal throws.
    /// </summary>
    public class IOService
    {
        public Dictionary<string, IOSignalProperties> Signals { get; } = new Dictionary<string, IOSignalProperties>();

        public Task<IOSignalProperties> GetIOSignalProperties(string name)
        {
            return Task.Run(() => Signals[name]);
        }
    }

    public class IOSignalProperties
    {
        public LogicalValue LogicalValue { get; set; } = new LogicalValue();
    }

    public class LogicalValue
    {
        public bool IsDigital { get; set; }
        public int DigitalValue { get; set; }
        public float AnalogValue { get; set; }
    }
}

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void Debug(string message)
        {
            Trace.WriteLine(message);
        }

        public static void LogException(Exception ex)
        {
            Trace.WriteLine(ex);
        }
    }
}

namespace ABB.Robotics.RobotStudio.Documents
{
    public class DocumentProvider
    {
        /// <summary>The folder that holds the provider's files.</summary>
        public string Url { get; set; }
    }

    public class DocumentInfo
    {
        public string FileName { get; set; }
        public bool Online { get; set; }
        public bool Downloaded { get; set; }
        public string DocumentType { get; set; }
        public DocumentProvider Provider { get; set; }

        public void UpdateTag(GraphicComponent gc)
        {
            gc.Tag = this;
        }
    }

    public class ComponentDocumentInfo : DocumentInfo
    {
        public static ComponentDocumentInfo FromFileInfo(FileInfo fileInfo)
        {
            return new ComponentDocumentInfo
            {
                FileName = fileInfo.Name,
                Downloaded = true,
                Provider = new DocumentProvider { Url = fileInfo.DirectoryName }
            };
        }
    }

    public static class DocumentManager
    {
        /// <summary>
        /// Copies the document from its provider's folder into a local cache and gives that path.
        /// </summary>
        public static Task<string> GetLocalCopyAsync(DocumentInfo docInfo)
        {
            return Task.Run(() =>
            {
                string cache = Path.Combine(Path.GetTempPath(), "HostStandInDocuments");
                Directory.CreateDirectory(cache);
                string local = Path.Combine(cache, docInfo.FileName);
                File.Copy(Path.Combine(docInfo.Provider.Url, docInfo.FileName), local, true);
                docInfo.Downloaded = true;
                return local;
            });
        }
    }
}
