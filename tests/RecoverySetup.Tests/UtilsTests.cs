/*
 * Tests Utils helpers: shortening a downloaded exe name, building paths under ApplicationData, and
 * overwriting text files.
 */
using System;
using System.IO;
using RecoverySetup.Until;
using Xunit;

namespace RecoverySetup.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void GetDownExeName_DropsSpacesAndBracketedParts()
        {
            // Spaces are removed, along with full-width and ASCII bracketed parts: "Data Recovery
            // （x64） (1).exe" gives "DataRecovery.exe".
            Assert.Equal("DataRecovery.exe", Utils.GetDownExeName("Data Recovery （x64） (1).exe"));
            Assert.Null(Utils.GetDownExeName(null));
        }

        [Fact]
        public void CreatUserRoleFilePath_MakesTheFolder_AndGivesEmptyForNoName()
        {
            var folder = "UtilsTests" + Guid.NewGuid().ToString("N");
            var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // An empty name gives "" but still creates the folder under ApplicationData.
            Assert.Equal("", Utils.CreatUserRoleFilePath("", folder));
            Assert.True(Directory.Exists(Path.Combine(root, folder)));
            Assert.Equal(Path.Combine(root, folder, "role.txt"), Utils.CreatUserRoleFilePath("role.txt", folder));
            Directory.Delete(Path.Combine(root, folder));
        }

        [Fact]
        public void TxtFileOverwrite_Truncates()
        {
            var path = Path.GetTempFileName();
            Utils.TxtFileOverwrite(path, "role-long");
            // The shorter text replaces the longer one fully, leaving "c" and not "cole-long".
            Utils.TxtFileOverwrite(path, "c");

            Assert.Equal("c", File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
