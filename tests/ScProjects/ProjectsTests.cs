/*
 * Tests project lookups on a scratch Projekte.dbf seeded with two projects: Hafen, whose drawing
 * and documentation folders lie under the scratch root, and Altstadt, whose documentation path is
 * empty. Other tests cover folder names from INI files, drawings outside any project, the CDX
 * index and the registry list of recent projects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using braraVia.Common;
using braraVia.StadtCAD;
using Microsoft.Win32;
using Xunit;

namespace Tests.ScProjects
{
    public class ProjectsTests : IDisposable
    {
        private readonly Dbk _Dbk = new Dbk();
        private readonly string _Root, _Planung;

        public ProjectsTests()
        {
            // Dir creates the folders; they are stored in Z_PFAD and S_PFAD with a trailing
            // backslash.
            _Root = _Dbk.Dir("Projekte", "Hafen");
            _Planung = _Dbk.Dir("Projekte", "Hafen", "Planung");
            AddProject("Hafen", 7, _Planung + "\\", _Root + "\\Doku\\");
            AddProject("Altstadt", 3, _Dbk.Dir("Projekte", "Alt") + "\\", "");
        }

        private void AddProject(string strName, int nNr, string strZ, string strS)
        {
            // The date and the time-of-day sit in separate columns; Infos.Created combines them.
            _Dbk.Append("Projekte.dbf", new DataRecord { { "P_NAME", strName }, { "P_NR", nNr }, { "Z_PFAD", strZ }, { "S_PFAD", strS },
                { "FIRSTWRITE", new DateTime(2024, 5, 17) }, { "FIRSTTIME", "08:15:30" }, { "ERZ_NAME", "Meier" }, { "INFO", "Neubau" } });
        }

        public void Dispose()
        {
            _Dbk.Dispose();
        }

        [Fact]
        public void GetProjectsListsNamesWithDrawingFoldersAndInfos()
        {
            DataRecord pProjects = Projects.GetProjects();
            // Without an index, names keep table order; after CreateIndex they come sorted.
            Assert.Equal(new[] { "Hafen", "Altstadt" }, pProjects.Keys);
            Assert.Equal(_Planung + "\\", pProjects["Hafen"]);

            // Passing true returns Project objects instead of a name-to-folder record.
            Project oProject = Projects.GetProjects(true).Single(p => p.Name == "Hafen");
            Assert.Equal(7, oProject.ID);
            Assert.Equal("Meier", oProject.Infos.CreatedByUser);

            oProject = Project.FromDb("Hafen", true);
            Assert.Equal("Hafen", oProject.Name);
            Assert.Equal(new DateTime(2024, 5, 17, 8, 15, 30), oProject.Infos.Created);
            Assert.Equal("Neubau", oProject.Infos.Text);
            Assert.Null(Project.FromDb("Unbekannt"));
        }

        [Fact]
        public void GetProjectsOfAnEmptyTableIsNull()
        {
            // A fresh Dbk has no project rows, and an empty table gives null rather than an empty
            // record.
            using (var dbk = new Dbk())
                Assert.Null(Projects.GetProjects());
        }

        [Fact]
        public void ProjectFoldersComeFromTheUserIniElseTheProductIniElseDefaults()
        {
            // With no INI files the defaults Planung and Plot apply.
            ProjectFolders folders = Projects.GetProjectFolders();
            Assert.Equal("Planung", folders.Zeichnungen);
            Assert.Equal("Plot", folders.Plot);

            // The product INI is written in Windows-1252 so the umlauts read back; DIR01, DIR03
            // and DIR06 feed the drawing, documentation and plot folders.
            File.WriteAllLines(Path.Combine(_Dbk.Folder, "STADTCAD.INI"), new[] { "[PROJEKTASSISTENT]", "DIR01=Pläne", "DIR03=Übersicht", "DIR06=Plots" }, Encoding.GetEncoding(1252));
            folders = Projects.GetProjectFolders();
            Assert.Equal(new[] { "Pläne", "Übersicht", "Plots" }, new[] { folders.Zeichnungen, folders.Dokumentation, folders.Plot });

            File.WriteAllLines(Path.Combine(_Dbk.Folder, "SC_USER.INI"), new[] { "[TABPAGENAMES]", "01=Karten" });
            // The user INI's TABPAGENAMES entry overrides the drawing folder only when true is
            // passed.
            Assert.Equal("Karten", Projects.GetProjectFolders(true).Zeichnungen);
        }

        [Fact]
        public void ProjectFoldersOfAProjectAreReadFromItsRow()
        {
            // Names match without regard to case but must match whole: the prefix "Hafe" and an
            // empty name give empty folders.
            Assert.Equal(_Root + "\\Doku\\", Projects.GetProjectFolders("hafen").Dokumentation);
            Assert.True(Projects.GetProjectFolders("Hafe").IsEmpty);
            Assert.True(Projects.GetProjectFolders("").IsEmpty);

            // "S" selects S_PFAD, the default selects Z_PFAD, and an unknown or blank name gives
            // null.
            Assert.Equal(_Root + "\\Doku\\", Projects.GetProjectFolder("Hafen", "S"));
            Assert.Equal(_Planung + "\\", Projects.GetProjectFolder("Hafen"));
            Assert.Null(Projects.GetProjectFolder("Unbekannt"));
            Assert.Null(Projects.GetProjectFolder(" "));
        }

        [Fact]
        public void FoldersOfADrawingComeFromItsProjectElseBesideItsFolder()
        {
            string strDwg = Path.Combine(_Planung, "Lageplan.dwg");
            // The drawing lies in Hafen's Z_PFAD, so its data folder and export names come from
            // that project; the export name is the data folder plus the drawing's base name and
            // extension.
            Assert.Equal(_Root + "\\Doku\\", Projects.GetDrawingDataDir(strDwg));
            Assert.Equal(_Root + "\\Doku\\Lageplan.csv", Projects.GetExportFileName(strDwg, "csv"));
            Assert.Equal("Hafen", Projects.ProjectName(strDwg));

            string strOther = _Dbk.Dir("Neu", "Planung");
            _Dbk.Dir("Neu", "Dokumentation");
            // Outside any project, "S" gives the Dokumentation sibling of the drawing folder, "T"
            // the folder itself, and the project name is the parent folder.
            Assert.Equal(Path.Combine(_Dbk.Folder, "Neu", "Dokumentation") + "/",
                Dbk.Unix(Projects.GetProjectFolderByDrawingFolder(Path.Combine(strOther, "Plan.dwg"), "S")));
            Assert.Equal(strOther + "/", Dbk.Unix(Projects.GetProjectFolderByDrawingFolder(strOther, "T")));
            Assert.Equal("Neu", Projects.ProjectName(Path.Combine(strOther, "Plan.dwg")));
        }

        [Fact]
        public void IndexIsCreatedUsedAndDeleted()
        {
            string strIndex = Path.Combine(_Dbk.Folder, "Projekte.cdx");
            Assert.True(Projects.CreateIndex());
            Assert.True(File.Exists(strIndex));
            // With the index, names come sorted and lookups still ignore case.
            Assert.Equal(new[] { "Altstadt", "Hafen" }, Projects.GetProjects().Keys);
            Assert.Equal(_Root + "\\Doku\\", Projects.GetProjectFolder("HAFEN", "S_PFAD"));
            Assert.Null(Projects.GetProjectFolder("Hafe"));
            Assert.Equal("Hafen", Project.FromDb("HAFEN").Name);

            Assert.True(Projects.DeleteIndex());
            Assert.False(File.Exists(strIndex));
            // ForceCreateIndex rebuilds the file after DeleteIndex removed it.
            Assert.True(Projects.ForceCreateIndex());
            Assert.True(File.Exists(strIndex));
        }

        [Fact]
        public void RecentProjectsAreSortedByPosition()
        {
            // Before the registry key exists, Items is null, List is empty and Last is null.
            Assert.Null(RecentProjects.Items);
            Assert.Empty(RecentProjects.List);
            Assert.Null(RecentProjects.Last);

            RegistryKey key = Registry.CurrentUser.CreateSubKey(ScProduct.ScRegistryKey + "\\Projekte");
            key.SetValue("2", "Altstadt");
            key.SetValue("10", "Bahnhof ");
            key.SetValue("1", "Hafen");
            // Value names are positions sorted as numbers, so 10 follows 2; the trailing space is
            // trimmed, and Last is position 1.
            Assert.Equal(new[] { "Hafen", "Altstadt", "Bahnhof" }, RecentProjects.List);
            Assert.Equal(10, RecentProjects.Items[2].Position);
            Assert.Equal("Hafen", RecentProjects.Last);
        }
    }
}
