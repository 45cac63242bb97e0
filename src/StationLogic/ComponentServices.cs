using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Documents;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using IDataObject = System.Windows.Forms.IDataObject;
using DataFormats = System.Windows.Forms.DataFormats;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Provides methods for importing components.
    /// </summary>
    public static class ComponentServices
    {
        /// <summary>
        /// File extensions which are always accepted as components.
        /// </summary>
        private static readonly List<string> _componentExtensions;

        /// <summary>
        /// Initializes static members of the <see cref="ComponentServices"/> class.
        /// </summary>
        static ComponentServices()
        {
            _componentExtensions = new List<string>();
            // Extensions are stored lower-case, so callers must lower-case before the lookup, as
            // CanImport does.
            _componentExtensions.AddRange(new string[] { ".rslib", ".rlb", ".rsxml", ".rsgfx" });
        }

        /// <summary>
        /// Determines whether a file can be imported as a component.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="checkProject">Specifies whether an active project is required.</param>
        /// <returns>True if the file can be imported as a component, false otherwise.</returns>
        public static bool CanImport(string fileName, bool checkProject)
        {
            // With checkProject set, nothing is importable while no project is open, whatever the
            // file type.
            if (checkProject && Project.ActiveProject == null)
                return false;

            // Geometry formats known to GraphicComponent are accepted first; the extension list
            // only adds library and component formats on top.
            if (GraphicComponent.CanImport(fileName))
                return true;

            // GetExtension includes the dot, so "Part.RSLIB" gives ".rslib" and matches; a name
            // without an extension gives an empty string and never matches.
            return _componentExtensions.Contains(System.IO.Path.GetExtension(fileName).ToLowerInvariant());
        }

        /// <summary>
        /// Determines whether a file can be imported as a component.
        /// </summary>
        /// <param name="docInfo">Document info object.</param>
        /// <param name="checkProject">Specifies whether an active project is required.</param>
        /// <returns>True if the file can be imported as a component, false otherwise.</returns>
        public static bool CanImport(DocumentInfo docInfo, bool checkProject)
        {
            if (checkProject && Project.ActiveProject == null)
                return false;
            else if (System.IO.Path.GetExtension(docInfo.FileName).ToLowerInvariant() == ".zip" && docInfo.Online)
                return docInfo.DocumentType == "Smart Component"
                    || docInfo.DocumentType == "Model";
            else
                return CanImport(System.IO.Path.Combine(docInfo.Provider.Url, docInfo.FileName), false);
        }

        /// <summary>
        /// Imports the specified component.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="importGeometry">Specified whether to import the geometry files.</param>
        /// <param name="parent">Parent object.</param>
        /// <param name="position">Position of the new component</param>
        /// <param name="showProgressDlg">Specifies whether a progress dialog should be shown.</param>
        /// <returns>The new component.</returns>
        public static async Task<GraphicComponent> ImportComponent(string fileName, bool importGeometry, IHasGraphicComponents parent, Vector3? position, bool showProgressDlg = true)
        {
            // Wraps the single file in a one-element list; FirstOrDefault gives null when nothing
            // was added, for example when the parent is a station.
            return (await ImportComponents(new string[] { fileName }, importGeometry, parent, position, GeoImportOptions.Default, null, showProgressDlg)).FirstOrDefault();
        }

        /// <summary>
        /// Imports the specified component.
        /// </summary>
        /// <param name="docInfo">Document info object.</param>
        /// <param name="importGeometry">Specifies whether to import the geometry files.</param>
        /// <param name="parent">Parent object.</param>
        /// <param name="position">Position of the new component</param>
        /// <returns>The new component.</returns>
        public static async Task<GraphicComponent> ImportComponent(DocumentInfo docInfo, bool importGeometry, IHasGraphicComponents parent, Vector3? position)
        {
            // An online document that is not yet downloaded goes through a local copy and the
            // string overload instead of the list import below.
            if (docInfo.Online && !docInfo.Downloaded)
            {
                var comp = await GetLocalCopyAsync(docInfo, importGeometry, parent, position);
                if (comp != null)
                    comp.DisconnectFromLibrary(); // it's better not to make it a library object by default
                return comp;
            }
            else
                return (await ImportComponents(new DocumentInfo[] { docInfo }, importGeometry, parent, position, GeoImportOptions.Default, null, true)).FirstOrDefault();
        }

        /// <summary>
        /// Downloads the file if necessary and calls <see cref="ImportComponent(string,bool,IHasGraphicComponents,Vector3?,bool)"/>.
        /// </summary>
        /// <param name="docInfo">Document info object.</param>
        /// <param name="importGeometry">Specified whether to import the geometry files.</param>
        /// <param name="parent">Parent object.</param>
        /// <param name="position">Position of the new component</param>
        /// <returns>The new component.</returns>
        private static async Task<GraphicComponent> GetLocalCopyAsync(DocumentInfo docInfo, bool importGeometry, IHasGraphicComponents parent, Vector3? position)
        {
            // Awaits the download, so the import below always works on a local path.
            var url = await DocumentManager.GetLocalCopyAsync(docInfo);
            return await ImportComponent(url, importGeometry, parent, position);
        }

        /// <summary>
        /// Imports specified components.
        /// </summary>
        /// <param name="fileNamesOrDocInfos">List of file names or document info objects.</param>
        /// <param name="importGeometry">Specifies whether to import the geometry files.</param>
        /// <param name="parent">Parent object.</param>
        /// <param name="position">Position of the first component.</param>
        /// <param name="geoOptions">Geo import options.</param>
        /// <param name="replacements">Path replacements.</param>
        /// <param name="showProgressDlg">Specifies whether a progress dialog should be shown.</param>
        /// <returns>A list of the new components.</returns>
        public static async Task<IEnumerable<GraphicComponent>> ImportComponents(IEnumerable<object> fileNamesOrDocInfos, bool importGeometry, IHasGraphicComponents parent, Vector3? position, GeoImportOptions geoOptions = GeoImportOptions.Default, Dictionary<string, string> replacements = null, bool showProgressDlg = true)
        {
            // Enumerates the input once here and again in the loop below, so the sequence must
            // give the same items both times.
            int count = fileNamesOrDocInfos.Count();
            ProgressDialog progDlg = null;
            if (showProgressDlg)
            {
                // The dialog limit is the item count, and each item advances it by one step.
                progDlg = await ProgressDialog.CreateAsync("Importing components", "Importing components, please wait...", false);
                progDlg.ProgressMaximum = count;
            }

            // Only components imported under a non-station parent are collected; station imports
            // add nothing, so the result can be empty.
            List<GraphicComponent> lstGC = new List<GraphicComponent>();
            try
            {
                // For a Station parent this is non-null, so the continue below is never taken for
                // it.
                Station station = parent as Station;
                foreach (object fileNameOrDocInfo in fileNamesOrDocInfos)
                {
                    // progDlg can be null - but it implements the try-methods allowing null this reference
                    if (progDlg.TryCancel())
                        break;

                    string fileName;
                    DocumentInfo docInfo = fileNameOrDocInfo as DocumentInfo;
                    if (docInfo != null)
                    {
                        // at this point where the real import happens only locals are possible
                        fileName = await DocumentManager.GetLocalCopyAsync(docInfo);
                        progDlg.TrySetMessage(string.Format(CultureInfo.CurrentCulture, "Importing {0}", System.IO.Path.GetFileName(docInfo.FileName)));
                    }
                    else
                    {
                        // Non-document items are taken by their string form, so a string passes
                        // through unchanged.
                        fileName = fileNameOrDocInfo.ToString();
                        progDlg.TrySetMessage(string.Format(CultureInfo.CurrentCulture, "Importing {0}", System.IO.Path.GetFileName(fileName)));
                    }

                    // Steps before the import, so the bar also moves for items that are skipped or
                    // fail.
                    progDlg.TryStep();
                    
                    GraphicComponent gc = null;
                    if (parent is Station)
                    {
                        if (station == null)
                            continue;

                        // A station document is loaded into the existing station, with its folder
                        // as the base directory, instead of being imported as a part.
                        if (GraphicComponent.IsStnDoc(fileName))
                        {
                            string dir = System.IO.Path.GetDirectoryName(fileName);
                            if (station != null)
                                station.LoadStation(fileName, false, dir);
                        }
                        else
                        {
                            Part part;
                            // With an active mechanism the geometry goes under that mechanism;
                            // otherwise it goes under the station.
                            Mechanism mech = station.ActiveMechanism;
                            if (mech != null)
                                part = mech.ImportGeometryPart(fileName, position);
                            else
                                part = station.ImportGeometryPart(fileName, position);

                            switch (geoOptions)
                            {
                                // Only AddLink records the source file on the part; other options
                                // leave the part without a link.
                                case GeoImportOptions.AddLink:
                                    AddLink(part, fileName);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // A parent that is neither a Station nor a GraphicComponent makes
                        // parentComp null and the import call below throws.
                        GraphicComponent parentComp = parent as GraphicComponent;

                        // to be able to debug potential exceptions
                        ApplicationLogger.Debug("importing " + fileName);

                        // play it save for now, there is some issue with units in Common version of API
                        gc = parentComp.ImportGeometryPart(fileName, false);
                        // Adds even a null result, so the list keeps one entry per imported file,
                        // null included.
                        lstGC.Add(gc);

                        if (gc != null)
                        {
                            // Document imports get their tag from the document info; online ones
                            // also get an internet source path.
                            if (docInfo != null)
                            {
                                docInfo.UpdateTag(gc);
                                if (docInfo.Online)
                                    gc.Source = GraphicComponent.InternetSourcePrefix + docInfo.FileName;
                            }
                            else if (fileName.ToLowerInvariant().EndsWith("zip"))
                            {
                                var fileInformation = new System.IO.FileInfo(fileName);
                                gc.Tag = ComponentDocumentInfo.FromFileInfo(fileInformation);
                                gc.Source = fileInformation.FullName;
                            }

                            // The link is only added to parts; other component kinds keep no
                            // source file.
                            if (importGeometry && gc is Part)
                                AddLink((Part)gc, fileName);

                            if (station != null && replacements != null)
                            {
                                string replacedPath;
                                // Replacement keys are full paths, so a relative file name is
                                // resolved before the lookup.
                                if (replacements.TryGetValue(System.IO.Path.GetFullPath(fileName), out replacedPath))
                                    station.AddReplacedFile(replacedPath, fileName);
                            }
                        }
                    }

                    // Recomputed every pass, so a station produced by the previous item becomes
                    // the target for replacement records.
                    station = parent as Station;
                    if (station == null && gc is Station)
                        station = gc as Station;
                }
            }
            finally
            {
                // Runs on cancel and on exceptions too, so the dialog never stays open after the
                // import ends.
                if (progDlg != null)
                    await progDlg.RemoveAsync();
            }

            return lstGC;
        }

        /// <summary>
        /// Adds a Link element next to a part.
        /// </summary>
        /// <param name="part">Part.</param>
        /// <param name="fileName">File name.</param>
        private static void AddLink(Part part, string fileName)
        {
            part.Source = fileName;
            // Saves the file's UTC write time next to the source path, which lets later changes to
            // the file be detected.
            part.SourceDateTime = System.IO.File.GetLastWriteTimeUtc(fileName);
        }

        /// <summary>
        /// Retrieves all files or document infos from the specified drop data.
        /// </summary>
        /// <param name="dataObj">Data drop object.</param>
        /// <returns>List of file names and/or document infos.</returns>
        private static IEnumerable GetDropData(object dataObj)
        {
            IDataObject dataObject = dataObj as IDataObject;
            if (dataObject != null)
            {
                IEnumerable fileNamesOrDocInfos = Enumerable.Empty<object>();

                if (dataObject.GetDataPresent(typeof(string[])) || dataObject.GetDataPresent(DataFormats.FileDrop))
                {
                    // Tries the typed string array first and falls back to the file-drop format
                    // when that data is missing.
                    fileNamesOrDocInfos = dataObject.GetData(typeof(string[])) as IEnumerable;
                    if (fileNamesOrDocInfos == null)
                        fileNamesOrDocInfos = dataObject.GetData(DataFormats.FileDrop) as IEnumerable;
                }
                else if (dataObject.GetDataPresent(typeof(DocumentInfo[])))
                    fileNamesOrDocInfos = dataObject.GetData(typeof(DocumentInfo[])) as IEnumerable;

                // Returns the Windows Forms result even when it is empty, without trying the WPF
                // interface.
                return fileNamesOrDocInfos;
            }

            System.Windows.IDataObject wpfDataObject = dataObj as System.Windows.IDataObject;
            if (wpfDataObject != null)
            {
                IEnumerable fileNamesOrDocInfos = Enumerable.Empty<object>();

                if (wpfDataObject.GetDataPresent(typeof(string[])) || wpfDataObject.GetDataPresent(System.Windows.DataFormats.FileDrop))
                {
                    fileNamesOrDocInfos = wpfDataObject.GetData(typeof(string[])) as IEnumerable;
                    if (fileNamesOrDocInfos == null)
                        fileNamesOrDocInfos = wpfDataObject.GetData(DataFormats.FileDrop) as IEnumerable;
                }
                else if (wpfDataObject.GetDataPresent(typeof(DocumentInfo[])))
                    fileNamesOrDocInfos = wpfDataObject.GetData(typeof(DocumentInfo[])) as IEnumerable;

                return fileNamesOrDocInfos;
            }
            
            // An unknown drop object gives an empty list, which CanDrop treats as not accepted.
            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// Determines whether the specified drop data can be accepted.
        /// </summary>
        /// <param name="dataObj">Drop data object.</param>
        /// <returns>True if the data can be accepted; false otherwise.</returns>
        public static bool CanDrop(object dataObj)
        {
            return CanDrop(dataObj, Project.ActiveProject as IHasGraphicComponents);
        }

        /// <summary>
        /// Determines whether the specified drop data can be accepted.
        /// </summary>
        /// <param name="dataObj">Drop data object.</param>
        /// <param name="parent">Parent object.</param>
        /// <returns>True if the data can be accepted; false otherwise.</returns>
        public static bool CanDrop(object dataObj, IHasGraphicComponents parent)
        {
            // Dropping is only enabled at the development feature level; every other level rejects
            // all drops.
            if (AppConfiguration.FeatureLevel != FeatureLevel.Development)
                return false;

            if (parent == null)
                return false;

            GraphicComponent gc = parent as GraphicComponent;
            // Components that belong to a library do not accept dropped imports.
            if (gc != null && gc.Library != null)
                return false;

            if (dataObj == null)
                return false;

            IEnumerable fileNamesOrDocInfos = GetDropData(dataObj);

            bool result = false;
            // A single item that cannot be imported rejects the whole drop; items of other types
            // are ignored.
            foreach (object fileNameOrDocInfo in fileNamesOrDocInfos)
            {
                if (fileNameOrDocInfo is string)
                {
                    if (CanImport((string)fileNameOrDocInfo, true))
                        result = true;
                    else
                        return false;
                }
                else if (fileNameOrDocInfo is DocumentInfo)
                {
                    if (CanImport((DocumentInfo)fileNameOrDocInfo, true))
                        result = true;
                    else
                        return false;
                }
            }

            // Still false when no item was a string or DocumentInfo, so empty drops are refused.
            return result;
        }

        /// <summary>
        /// Handles a drop.
        /// </summary>
        /// <param name="dataObj">Data object.</param>
        /// <param name="position">Position for the component</param>
        public static void HandleDrop(object dataObj, Vector3? position)
        {
            HandleDrop(dataObj, Project.ActiveProject as IHasGraphicComponents, position);
        }

        /// <summary>
        /// Imports the dropped components.
        /// </summary>
        /// <param name="dataObj">Drop data object.</param>
        /// <param name="parent">Parent object.</param>
        /// <param name="position">Position for the component</param>
        public static async void HandleDrop(object dataObj, IHasGraphicComponents parent, Vector3? position)
        {
            try
            {
                IEnumerable fileNamesOrDocInfos = GetDropData(dataObj);

                // A string array matches IEnumerable of string; a DocumentInfo array matches only
                // the second cast, so one drop gives only one import.
                IEnumerable<string> fileNames = fileNamesOrDocInfos as IEnumerable<string>;
                if (fileNames != null)
                {
                    await ImportComponents(fileNames, true, parent, position);
                }

                IEnumerable<DocumentInfo> docInfos = fileNamesOrDocInfos as IEnumerable<DocumentInfo>;
                if (docInfos != null)
                {
                    await ImportComponents(docInfos, true, parent, position);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }
        }
    }
}
