/*
 * Exercises the component import helpers against a fresh station and a private temp folder for
 * each test instance. The constructor creates that folder and makes the station the active
 * project. Dispose clears the active project, restores the feature level captured at construction
 * and deletes the folder, so a test may change any of these freely. MakeFile writes small files
 * whose text is their own name, which gives the import calls real paths with the wanted extensions
 * and real write times. The tests check which files, documents and drops are accepted, where
 * imported parts land, and what source, timestamp, tag and replacement data they carry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Documents;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationLogic;
using Xunit;

namespace ValleTia.Tests
{
    public class ComponentServicesTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no dashes) keeps the folder of each instance apart,
        /// since xUnit builds a new instance for every test.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "CompSvc" + Guid.NewGuid().ToString("N"));
        readonly Station m_station = new Station { Name = "Station" };
        /// <summary>
        /// Captured here so Dispose can put back the level that CanDropRefusesEarly raises to
        /// Development.
        /// </summary>
        readonly FeatureLevel m_level = AppConfiguration.FeatureLevel;

        public ComponentServicesTests()
        {
            Directory.CreateDirectory(m_dir);
            // Every test starts with this station active; tests that need no project clear it
            // themselves, and Dispose clears it again.
            Project.ActiveProject = m_station;
        }

        public void Dispose()
        {
            Project.ActiveProject = null;
            AppConfiguration.FeatureLevel = m_level;
            // The recursive delete removes what MakeFile and SaveCopyAs wrote here; the downloaded
            // copy in the online test lies outside this folder, so that test deletes it itself.
            Directory.Delete(m_dir, true);
        }

        string MakeFile(string name)
        {
            string path = Path.Combine(m_dir, name);
            // The text does not matter here; the file only has to exist with a last write time
            // that the SourceDateTime asserts can compare.
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// With a project open, .stl and the upper-case .RSLIB are expected to be importable and
        /// .txt is refused; once no project is active, even .stl is refused.
        /// </summary>
        [Theory]
        [InlineData("box.stl", true, true)]
        [InlineData("Part.RSLIB", true, true)]
        [InlineData("notes.txt", true, false)]
        [InlineData("box.stl", false, false)]
        public void CanImportFileByExtensionAndProject(string file, bool withProject, bool expected)
        {
            if (!withProject)
                Project.ActiveProject = null;
            Assert.Equal(expected, ComponentServices.CanImport(file, true));
        }

        /// <summary>
        /// An online .zip with the same name and provider is expected to be importable only when
        /// its DocumentType is "Model".
        /// </summary>
        [Theory]
        [InlineData("Model", true)]
        [InlineData("Image", false)]
        public void CanImportOnlineZipByDocumentType(string type, bool expected)
        {
            var doc = new DocumentInfo { FileName = "robot.zip", Online = true, DocumentType = type, Provider = new DocumentProvider { Url = m_dir } };
            Assert.Equal(expected, ComponentServices.CanImport(doc, true));
        }

        [Fact]
        public async Task ImportIntoStationGoesUnderActiveMechanismWithLink()
        {
            string first = MakeFile("first.stl"), second = MakeFile("second.stl");
            // With the second argument false, the returned list is expected to be empty, though
            // the part still appears directly under the station below.
            Assert.Empty(await ComponentServices.ImportComponents(new[] { first }, false, m_station, null, showProgressDlg: false));
            var mech = new Mechanism { Name = "Robot" };
            m_station.GraphicComponents.Add(mech);
            m_station.ActiveMechanism = mech;
            // Once Robot is the active mechanism, the second part is expected under it rather than
            // under the station; AddLink makes it record its source.
            await ComponentServices.ImportComponents(new[] { second }, false, m_station, null, GeoImportOptions.AddLink, null, false);

            Part p1 = m_station.GraphicComponents.OfType<Part>().Single(), p2 = mech.GraphicComponents.OfType<Part>().Single();
            Assert.Equal(new[] { "first", "second" }, new[] { p1.Name, p2.Name });
            // The first import used no AddLink, so no Source was recorded, while the second
            // carries the file path and its UTC last write time.
            Assert.Null(p1.Source);
            Assert.Equal(second, p2.Source);
            Assert.Equal(File.GetLastWriteTimeUtc(second), p2.SourceDateTime);
        }

        [Fact]
        public async Task StationFileIsLoadedIntoStation()
        {
            var other = new Station { Name = "Other" };
            other.GraphicComponents.Add(new Part { Name = "Table" });
            string file = Path.Combine(m_dir, "cell.rsstn");
            // Saving a separate station gives a real .rsstn file; importing it into m_station is
            // expected to merge its Table part in as the only component, rather than adding the
            // station as one item.
            other.SaveCopyAs(file, true);

            await ComponentServices.ImportComponents(new[] { file }, true, m_station, null, showProgressDlg: false);
            Assert.Equal("Table", m_station.GraphicComponents.Single().Name);
        }

        [Fact]
        public async Task ImportIntoGroupAddsLinkRecordsReplacementAndTagsZip()
        {
            var group = new GraphicComponentGroup { Name = "Group" };
            m_station.GraphicComponents.Add(group);
            string cell = Path.Combine(m_dir, "cell.rsstn");
            new Station { Name = "Cell" }.SaveCopyAs(cell, true);
            string stl = MakeFile("box.stl"), zip = MakeFile("kit.zip");
            // The station that the first item gives is the target of the later replacement records.
            var replacements = new Dictionary<string, string> { { Path.GetFullPath(stl), "old.stl" } };

            // With the second argument true, the call returns the created components, and they are
            // expected to equal the group's children in array order: the station from cell.rsstn,
            // the box part, then the zip component.
            var result = (await ComponentServices.ImportComponents(new[] { cell, stl, zip }, true, group, null, GeoImportOptions.Default, replacements, false)).ToList();

            Assert.Equal(group.GraphicComponents, result);
            var box = (Part)result[1];
            Assert.Equal(stl, box.Source);
            Assert.Equal(File.GetLastWriteTimeUtc(stl), box.SourceDateTime);
            // The replacement map is keyed by the full path of box.stl; the station is expected to
            // record "old.stl" as replaced by that stl path.
            Assert.Equal(stl, ((Station)result[0]).ReplacedFiles["old.stl"]);
            // The zip component is expected to carry a ComponentDocumentInfo tag with the bare
            // file name, while its Source keeps the full path.
            var tag = Assert.IsType<ComponentDocumentInfo>(result[2].Tag);
            Assert.Equal("kit.zip", tag.FileName);
            Assert.Equal(zip, result[2].Source);
        }

        [Fact]
        public async Task OnlineDocumentIsDownloadedFirstAndNotLibraryObject()
        {
            var group = new GraphicComponentGroup { Name = "Group" };
            m_station.GraphicComponents.Add(group);
            // The name is made unique so that a downloaded copy cannot clash with one left by
            // another run.
            string name = "lib" + Guid.NewGuid().ToString("N") + ".rslib";
            MakeFile(name);
            var doc = new DocumentInfo { FileName = name, Online = true, Provider = new DocumentProvider { Url = m_dir } };

            GraphicComponent gc = await ComponentServices.ImportComponent(doc, true, group, null);

            string local = ((Part)gc).Source;
            Assert.True(doc.Downloaded && File.Exists(local));
            // Source is expected to be the downloaded local copy, outside m_dir, and not the
            // provider's own file.
            Assert.NotEqual(m_dir, Path.GetDirectoryName(local));
            // Although the file is an .rslib, the imported component is expected to have no
            // Library.
            Assert.Null(gc.Library);
            File.Delete(local);
        }

        [Fact]
        public async Task ImportWithProgressDialogLeavesNoDialogOpen()
        {
            // Documents: the import awaits their local copies while the dialog is open.
            var docs = new[] { MakeFile("a.stl"), MakeFile("b.stl") }.Select(f => new DocumentInfo { FileName = Path.GetFileName(f), Downloaded = true, Provider = new DocumentProvider { Url = m_dir } });
            // No showProgressDlg argument is given, so the call runs with its default, unlike the
            // other import tests; both parts must arrive and no form may stay open after the
            // await.
            await ComponentServices.ImportComponents(docs.ToArray(), false, m_station, null);
            Assert.Equal(2, m_station.GraphicComponents.Count);
            Assert.Empty(Application.OpenForms.Cast<Form>());
        }

        [Fact]
        public void CanDropRefusesEarly()
        {
            // The drop carries box.stl, a file that CanImport accepts with a project open.
            var data = new DataObject(DataFormats.FileDrop, new[] { "box.stl" });
            // At the starting feature level the drop is expected to be refused even onto the
            // active station.
            Assert.False(ComponentServices.CanDrop(data, m_station));

            // After raising the level to Development, refusal is still expected with no active
            // project, onto a library group, and with null data.
            AppConfiguration.FeatureLevel = FeatureLevel.Development;
            Project.ActiveProject = null;
            Assert.False(ComponentServices.CanDrop(data));
            Assert.False(ComponentServices.CanDrop(data, new GraphicComponentGroup { Library = new GraphicComponentLibrary() }));
            Assert.False(ComponentServices.CanDrop(null, m_station));
        }
    }
}
