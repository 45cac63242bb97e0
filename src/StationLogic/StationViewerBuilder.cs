/*
 * Builds a standalone station viewer executable by copying an unpacker .exe and embedding
 * everything the viewer needs as raw-data resources. These are an optional simulation recording,
 * copies of the station and its libraries, runtime binaries, per-culture resource files, graphics
 * assets and schemas. CreateViewer opens one resource update on the target file, and every helper
 * appends to that handle through AddFileToResource. The update is committed only if every step
 * finishes; otherwise it is discarded. AddFileToResource splits each file into zlib-compressed
 * chunks, each named by its upper-cased relative path plus a chunk number. SaveStationViewerFile
 * is a separate path that saves a station copy with the recording stored as a project document.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using RobotStudio.API.Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValleTia.StationLogic
{
    public static class StationViewerBuilder
    {
        /// <summary>
        /// Win32 resource type for raw application data; every embedded chunk uses it.
        /// </summary>
        const uint RT_RCDATA = 10;

        #region DLLImport resource methods
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr BeginUpdateResource(
            string pFileName,
            [MarshalAs(UnmanagedType.Bool)] bool bDeleteExistingResources);

        // Update Resource FME/FMF
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UpdateResource(
            IntPtr hUpdate,                     // handle to resource-update file
            uint lpType,                        // resource type
            string lpName,                      // resource name
            UInt16 wLanguage,                   // language id
            IntPtr lpData,                      // resource data
            UInt32 cbData);								// length of resource data

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool EndUpdateResource(IntPtr hUpdate, bool fDiscard);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("ZLib1.dll", EntryPoint = "compress", CallingConvention = CallingConvention.Cdecl)]
        static extern int Compress([In, Out] byte[] dest, ref int destLen, byte[] source, int sourceLen);

        [DllImport("ZLib1.dll", EntryPoint = "compress2", CallingConvention = CallingConvention.Cdecl)]
        static extern int Compress2([In, Out] byte[] dest, ref int destLen, byte[] source, int sourceLen, int level);
        #endregion
        /// <summary>
        /// Changes the station in place: components linked to a library are disconnected, and any
        /// recording is added as a SimRecording.dat document. It then saves a copy under fileName.
        /// The finally rolls back the current undo step whether or not the save succeeded.
        /// </summary>
        public static void SaveStationViewerFile(Station stn, string fileName)
        {
            try
            {
                // Disconnect from any library data that is not wanted in stationviewer.
                foreach (var gc in stn.GraphicComponents.Descendants(gc => gc.ChildInstances)
                    .Where(gc => gc.Library != null))
                {
                    gc.DisconnectFromLibrary();
                }
                // First handle a simulation recording
                SimRecorder.SimRecording simRecording = SimRecorder.GetRecording();
                if (simRecording != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        SimRecorder.SaveRecording(simRecording, ms);
                        // Save the simulating recording into the document list of the Station for saving.
                        stn.Documents.Add(new ProjectDocument("SimRecording.dat", ms.ToArray()));
                    }
                }
                // Save the station as a copy (new unsaved station)
                stn.SaveCopyAs(fileName, true);
            }
            finally
            {
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
        }
        public static void CreateViewer(ABB.Robotics.RobotStudio.Stations.Station stn, bool as64Bit, string exeFileName)
        {
            // A random folder under the temp path holds the intermediate station, library and
            // recording files. It is deleted at the end, and any failure to delete is ignored.
            var tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDir);
            // Make a copy of the stationviewer unpacker to the target .exe.
            File.Copy(Path.Combine(ApiConfiguration.Bin32Directory, "StationViewerUnpacker.exe"),
                exeFileName, true);
            // Passing false keeps the resources already in the copied unpacker, and the new
            // entries are added alongside them.
            IntPtr resHandle = BeginUpdateResource(exeFileName, false);
            // On a failure the update is discarded, so nothing is written.
            bool discard = true;
            try
            {
                AddSimRecording(tempDir, resHandle);
                // customKin comes back true when any mechanism's model name starts with IRB3. In
                // that case CustomKinematics.dll is embedded too.
                CopyLibrariesAndStation(stn, tempDir, resHandle, out bool customKin);
                AddBinaries(as64Bit, resHandle);
                if (customKin)
                    AddBinary("CustomKinematics.dll", as64Bit, resHandle);
                AddResources(resHandle);
                AddGraphicalAssets(resHandle);
                AddSchemas(resHandle);
                // Reached only when every step above returned without throwing. An exception
                // leaves discard true, so EndUpdateResource drops all queued entries and the
                // copied unpacker keeps only its original resources.
                discard = false;
            }
            finally
            {
                EndUpdateResource(resHandle, discard);
                try { Directory.Delete(tempDir, true); } catch { }
            }
        }

        /// <summary>
        /// Order matters here. Each library gets its relative location set inside the loop, the
        /// station copy is saved after the loop, and the queued cleanup actions clear those
        /// locations only in the finally.
        /// </summary>
        static void CopyLibrariesAndStation(Station stn, string tempDir, IntPtr resHandle, out bool customKin)
        {
            List<Action> cleanUp = new List<Action>();
            try
            {
                // Streaming of AssetData and GeoPart is switched off for the saves below and
                // switched back on in the finally, even when a save throws.
                PimTypeManager.EnableStreamType(typeof(AssetData), false);
                PimTypeManager.EnableStreamType(typeof(GeoPart), false);

                var allGraphicalComponents = stn.GraphicComponents.Descendants(gc => gc.ChildInstances).ToList();
                customKin = allGraphicalComponents.OfType<Mechanism>().Any(m => m.ModelName.StartsWith("IRB3"));

                // Distinct removes repeated library objects, so a library used by several
                // components is written once.
                var libs = allGraphicalComponents
                    .Where(gc => gc.Library != null)
                    .Select(gc => gc.Library)
                    .Distinct();
                int libCount = 0;
                foreach (GraphicComponentLibrary lib in libs)
                {
                    // The counter prefix keeps file names unique when root names match, e.g. two
                    // libraries whose fixed root name is Gripper become 0_Gripper.rslib and
                    // 1_Gripper.rslib.
                    var libName = $"{libCount++}_{FileServices.FixFileName(lib.RootComponent.Name, "")}.rslib";
                    var libFileName = Path.Combine(tempDir, libName);

                    //Makes really sure we write the lib files with the viewers streamingFormat
                    ((Project)lib).SaveCopyAs(libFileName);

                    //renames library file inside resource to match with the relative location
                    AddFileToResource(resHandle, libFileName);
                    StationsHelper.SetRelativeLocation(lib, libName);

                    // The lambda captures this iteration's lib, so each cleanup action resets its
                    // own library.
                    cleanUp.Add(() => StationsHelper.SetRelativeLocation(lib, null));
                }
                var stationName = Path.Combine(tempDir, "Station.rsstn");
                //get the graphical view
                var graphicalView = UIEnvironment.Windows.FirstOrDefault(w => w.Control == GraphicControl.ActiveGraphicControl);
                // When a window holds the active graphic control, the station's stored views are
                // replaced by that one view, captioned like the window. Otherwise the existing
                // views are kept.
                if (graphicalView != null)
                {
                    StationsHelper.ClearViews(stn);
                    StationsHelper.SaveView(stn, (GraphicControl)graphicalView.Control, graphicalView.Caption);
                }

                stn.SaveCopyAs(stationName, true);
                AddFileToResource(resHandle, stationName);
                // Once the station is in resource, we wont be needing the file.
            }
            finally
            {
                PimTypeManager.EnableStreamType(typeof(AssetData), true);
                PimTypeManager.EnableStreamType(typeof(GeoPart), true);
                foreach (var action in cleanUp)
                    action();
            }
        }

        /// <summary>
        /// Writes the current recording, if there is one, into the temp folder and embeds it.
        /// CreateNew cannot collide here because the folder was created empty just before.
        /// </summary>
        static void AddSimRecording(string tempDir, IntPtr resHandle)
        {
            var simRecording = SimRecorder.GetRecording();
            if (simRecording != null)
            {
                string simFilePath = Path.Combine(tempDir, "SimRecording.dat");
                using (FileStream fs = new FileStream(simFilePath, FileMode.CreateNew))
                {
                    SimRecorder.SaveRecording(simRecording, fs);
                }
                AddFileToResource(resHandle, simFilePath);
            }
        }

        /// <summary>
        /// Each name goes through AddBinary, so a name found in neither candidate folder is skipped
        /// rather than failing the build.
        /// </summary>
        static void AddBinaries(bool as64Bit, IntPtr resHandle)
        {
            // Main files
            foreach (var file in new[] {"RobotStudio.Native.Graphics.dll",
                "openvr_api.dll",
                "StudioAppFramework.dll",
                "TDx.TDxInput.dll",
                "RobotStudio.Resources.dll",
                "ABB.Robotics.Math.dll",
                "ABB.Robotics.RobotStudio.dll",
                "ABB.Robotics.RobotStudio.Environment.dll",
                "ABB.Robotics.RobotStudio.Stations.dll",
                "ABB.Robotics.RobotStudio.Controllers.dll",
                "RobotStudio.Services.Graphics.dll",
                "RobotStudio.Services.RobApi.dll",
                "Ionic.Zip.Reduced.dll",
                "Windows7.Multitouch.dll",
                "Windows7.Multitouch.WinForms.dll",
                "StationViewer.exe",
                "StationViewer.exe.config"})
                AddBinary(file, as64Bit, resHandle);
        }

        static void AddBinary(string file, bool as64Bit, IntPtr resHandle)
        {
            // 64-bit viewers take files from BinDirectory and 32-bit viewers from Bin32Directory.
            // The system directory is the fallback, and a file missing there too is left out
            // without error.
            string fileName = Path.Combine(as64Bit ? ApiConfiguration.BinDirectory : ApiConfiguration.Bin32Directory, file);
            if (!File.Exists(fileName))
            {
                // When Robotstudio is 32bit and its a sealed 32bit pack, these files exist in windows system directory.
                fileName = Path.Combine(Environment.SystemDirectory, file);
                if (!File.Exists(fileName))
                    return;
            }
            AddFileToResource(resHandle, fileName);
        }
        static void AddGraphicalAssets(IntPtr resHandle)
        {
            // Every file in the Fonts, Shaders and Cursors folders is embedded, keeping its
            // Graphics subfolder path in the resource name.
            foreach (string file in Directory.GetFiles(Path.Combine(ApiConfiguration.DataDirectory, "Graphics", "Fonts")))
                AddFileToResource(resHandle, file, Path.Combine("Graphics", "Fonts"));

            foreach (string file in Directory.GetFiles(Path.Combine(ApiConfiguration.DataDirectory, "Graphics", "Shaders")))
                AddFileToResource(resHandle, file, Path.Combine("Graphics", "Shaders"));

            foreach (string file in Directory.GetFiles(Path.Combine(ApiConfiguration.DataDirectory, "Graphics", "Cursors")))
                AddFileToResource(resHandle, file, Path.Combine("Graphics", "Cursors"));
        }
        static void AddResources(IntPtr resHandle)
        {
            // Resources
            string[] resourceFiles = new[]
            {
                "StationViewer.resources.dll",
                "StudioAppFramework.resources.dll",
                "RobotStudio.Resources.resources.dll",
                "StationViewer.Controls.xml",
                "StationViewer.Ribbon.xml"
            };
            // Each subdirectory of Bin32Directory is treated as a culture folder, even for 64-bit
            // viewers. Any listed file it contains is embedded under that folder's name, e.g.
            // de\StationViewer.resources.dll becomes DE\STATIONVIEWER.RESOURCES.DLL.01.
            foreach (string cultureDir in Directory.GetDirectories(ApiConfiguration.Bin32Directory))
            {
                foreach (var resourceFile in resourceFiles)
                {
                    var resName = Path.Combine(cultureDir, resourceFile);
                    if (File.Exists(resName))
                        AddFileToResource(resHandle, resName, Path.GetFileName(cultureDir));
                }
            }
        }
        static void AddSchemas(IntPtr resHandle)
        {
            // The schemas are not checked for existence. File.OpenRead throws for a missing one,
            // which makes CreateViewer discard the whole update.
            foreach (var file in new[]
                {
                    "CommandBarControls.xsd",
                    "ControlHelpTexts.xsd",
                    "Ribbon.xsd"
                })
                AddFileToResource(resHandle, Path.Combine(ApiConfiguration.DataDirectory, "Schemas", file), "Schemas");
        }

        static void AddFileToResource(IntPtr handle, string fileName)
        {
            AddFileToResource(handle, fileName, null);
        }
        /// <summary>
        /// Add resource to exe file (Update resource, checks case names are in upper)
        /// </summary>
        /// <param name="handle">Handle</param>
        /// <param name="fileName">Full path to file to add as resource</param>
        /// <param name="subDir">Added to file name as folder relative </param>
        static void AddFileToResource(IntPtr handle, string fileName, string subDir)
        {
            // Reads the file in chunks of up to 8 MiB. An empty file gives a zero-size buffer, so
            // the first read returns 0 and no resource is added.
            using (FileStream fs = File.OpenRead(fileName))
            {
                int bufferSize = Math.Min(8 * 1024 * 1024, (int)fs.Length);
                byte[] bufferU;
                byte[] bufferC;
                while (true)
                {
                    try
                    {
                        bufferU = new byte[bufferSize];
                        // The compressed buffer leaves room for incompressible data to grow by
                        // 0.1% plus 12 bytes, e.g. an 8388608-byte chunk gets 8388608 + 12 + 8388
                        // = 8397008 bytes.
                        bufferC = new byte[(bufferSize) + 12 + bufferSize / 1000];
                        break;
                    }
                    catch (OutOfMemoryException)
                    {
                        // On an allocation failure the chunk size is halved, rounding up, e.g.
                        // 8388608 becomes 4194304, and both buffers are tried again.
                        bufferSize = (bufferSize + 1) / 2;
                    }
                }
                int index = 1;

                while (true)
                {
                    int readbytes = fs.Read(bufferU, 0, bufferSize);

                    if (readbytes == 0)
                        break;
                    int bufCSize = bufferC.Length;
                    // Level 9 is zlib's highest compression. bufCSize goes in as the buffer
                    // capacity and comes back as the number of compressed bytes written.
                    Compress2(bufferC, ref bufCSize, bufferU, readbytes, 9);
                    IntPtr ptrPacked = Marshal.AllocHGlobal(bufCSize + 4);
                    try
                    {
                        // Each resource is a 4-byte int holding bufferU.Length followed by the
                        // compressed bytes. That is why 4 extra bytes are allocated and passed as
                        // the size.
                        Marshal.WriteInt32(ptrPacked, bufferU.Length);
                        for (int j = 0; j < bufCSize; j++)
                            Marshal.WriteByte(ptrPacked, j + 4, bufferC[j]);
                        // Chunk names get a two-digit counter starting at 01 and are upper-cased
                        // together with any subfolder, e.g. chunk 2 of font.ttf under
                        // Graphics\Fonts is GRAPHICS\FONTS\FONT.TTF.02.
                        string destinationName = Path.Combine(subDir ?? "",
                            Path.GetFileName(fileName) + "." + (index++).ToString("00")).ToUpperInvariant();
                        UpdateResource(handle, RT_RCDATA, destinationName, 0, ptrPacked, (uint)(bufCSize + 4));
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(ptrPacked);
                    }
                }
            }
        }


    }
}
