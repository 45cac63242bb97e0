/*
 * Tests for StationViewerBuilder, which saves a station as a viewer file and packs it into a
 * viewer executable. MakeStation builds a station with a library-linked component inside a group
 * and a mechanism of a chosen model, and installs a fixed simulation recording. The first test
 * loads the saved XML and checks that the copy is unlinked and carries the recording, and that the
 * live station is left unchanged. The second test reads the resources appended after the unpacker
 * bytes with ReadResources and decompresses chunks with Inflate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using ValleTia.StationLogic;
using Xunit;

namespace ValleTia.Tests
{
    public class StationViewerTests
    {
        /// <summary>
        /// Both tests compare the saved or packed recording against this same array.
        /// </summary>
        static readonly byte[] s_recording = { 1, 2, 3 };

        /// <summary>
        /// A station with a library component inside a group and a mechanism of the given model.
        /// </summary>
        static Station MakeStation(string model, out GraphicComponentLibrary lib)
        {
            Project.UndoContext.EndUndoStep();
            // The recording is set on SimRecorder, so it travels through the builder rather than
            // through the station object.
            SimRecorder.Recording = new SimRecorder.SimRecording { Data = s_recording };
            var gripper = new GraphicComponent { Name = "Gripper" };
            lib = new GraphicComponentLibrary { RootComponent = gripper };
            // The link runs both ways: the library's root is the gripper and the gripper points
            // back, which the first test checks after saving.
            gripper.Library = lib;
            var group = new GraphicComponentGroup { Name = "Cell" };
            group.GraphicComponents.Add(gripper);
            var stn = new Station { Name = "Stn" };
            stn.GraphicComponents.Add(group);
            stn.GraphicComponents.Add(new Mechanism { Name = "Robot", ModelName = model });
            return stn;
        }

        [Fact]
        public void SaveStationViewerFileSavesUnlinkedCopyWithRecordingAndRollsBack()
        {
            Station stn = MakeStation("IRB1200", out var lib);
            string file = Path.GetTempFileName();
            try
            {
                StationViewerBuilder.SaveStationViewerFile(stn, file);

                XElement copy = XElement.Load(file);
                Assert.Contains(copy.Descendants("Component"), c => (string)c.Attribute("name") == "Gripper");
                // No saved component may carry a library attribute, so the copy holds the gripper
                // without its library link.
                Assert.DoesNotContain(copy.Descendants("Component"), c => c.Attribute("library") != null);
                // Single throws if zero or several documents have this name.
                XElement doc = copy.Elements("Document").Single(d => (string)d.Attribute("name") == "SimRecording.dat");
                Assert.Equal(s_recording, Convert.FromBase64String(doc.Value));

                // After saving, the live station must be back as it was: same library link and no
                // documents left added.
                GraphicComponent gripper = ((GraphicComponentGroup)stn.GraphicComponents["Cell"]).GraphicComponents["Gripper"];
                Assert.Same(lib, gripper.Library);
                Assert.Empty(stn.Documents);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// IRB360 expects a custom kinematics resource and IRB1200 does not.
        /// </summary>
        [Theory]
        [InlineData("IRB360", true)]
        [InlineData("IRB1200", false)]
        public void CreateViewerPacksEveryFileIntoUnpackerCopy(string model, bool customKin)
        {
            Station stn = MakeStation(model, out var lib);
            string exe = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");
            try
            {
                StationViewerBuilder.CreateViewer(stn, false, exe);

                byte[] unpacker = File.ReadAllBytes(Path.Combine(ApiConfiguration.Bin32Directory, "StationViewerUnpacker.exe"));
                byte[] target = File.ReadAllBytes(exe);
                // Take compares only the first unpacker.Length bytes, so the output must start
                // with the unpacker byte for byte.
                Assert.Equal(unpacker, target.Take(unpacker.Length));
                Dictionary<string, byte[]> res = ReadResources(target);
                // Packed names are upper case with a ".01" suffix, and the library is packed under
                // a "0_" prefix.
                foreach (string name in new[] { "0_GRIPPER.RSLIB.01", "STATION.RSSTN.01", "SIMRECORDING.DAT.01",
                    "SCHEMAS/RIBBON.XSD.01", "EN/STATIONVIEWER.RESOURCES.DLL.01", "GRAPHICS/FONTS/DEFAULT.FNT.01" })
                    Assert.Contains(name, res.Keys);
                Assert.Equal(customKin, res.ContainsKey("CUSTOMKINEMATICS.DLL.01"));

                byte[] ribbon = File.ReadAllBytes(Path.Combine(ApiConfiguration.DataDirectory, "Schemas", "Ribbon.xsd"));
                Assert.Equal(ribbon, Inflate(res["SCHEMAS/RIBBON.XSD.01"]));
                Assert.Equal(s_recording, Inflate(res["SIMRECORDING.DAT.01"]));
                // The station copy refers to the library by the name it is packed under.
                Assert.Contains("library=\"0_Gripper.rslib\"", Encoding.UTF8.GetString(Inflate(res["STATION.RSSTN.01"])));
                Assert.Null(lib.RelativeLocation);
            }
            finally
            {
                File.Delete(exe);
            }
        }

        /// <summary>
        /// Reads the resources that the native stand-in appends (layout at the top of
        /// stubs/native/kernel32.c): each is type, name length, name, data length, data; then
        /// count, length and magic.
        /// </summary>
        static Dictionary<string, byte[]> ReadResources(byte[] file)
        {
            // The trailer is the last 12 bytes: count at end, block length at end+4, magic at
            // end+8; for a 1000-byte file, end is 988.
            int end = file.Length - 12;
            Assert.Equal(0x53455252u, BitConverter.ToUInt32(file, end + 8));
            // The block ends where the trailer starts, so with length 200 and end 988 it is read
            // from offset 788.
            var reader = new BinaryReader(new MemoryStream(file, end - BitConverter.ToInt32(file, end + 4), BitConverter.ToInt32(file, end + 4)));
            var res = new Dictionary<string, byte[]>();
            for (int i = BitConverter.ToInt32(file, end); i > 0; i--)
            {
                Assert.Equal(10u, reader.ReadUInt32());
                string name = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                // Dictionary.Add throws on a duplicate name, so each resource name must be unique.
                res.Add(name, reader.ReadBytes(reader.ReadInt32()));
            }
            return res;
        }

        /// <summary>
        /// A packed chunk: a 4-byte length, then zlib data (a 2-byte header before the deflate
        /// stream).
        /// </summary>
        static byte[] Inflate(byte[] chunk)
        {
            using (var inflated = new MemoryStream())
            {
                // Offset 6 skips the 4-byte length and the 2-byte header.
                using (var deflate = new DeflateStream(new MemoryStream(chunk, 6, chunk.Length - 6), CompressionMode.Decompress))
                    deflate.CopyTo(inflated);
                // ToArray runs after the deflate stream is disposed, so all output has been
                // copied.
                return inflated.ToArray();
            }
        }
    }
}
