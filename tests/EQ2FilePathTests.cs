/*
 * Tests EQ2FilePath and EQ2MapConfig against real folders in the temp directory and real keys
 * under HKEY_LOCAL_MACHINE. Folder builds a throwaway game folder, Store writes one registry
 * value, Tool stores a folder under a random program name's own key before constructing, and
 * MapConfigFile points the updater's App Paths entry at a fresh config file. Random program names
 * keep those keys apart, while the EQ2Login, MapIndexUpdater and App Paths keys are shared and
 * overwritten by whichever test stores them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.Win32;
using Xunit;

namespace EvvaRo.EQ2.FilePath.Tests
{
    // One class, so the tests that share registry keys never run at the same time.
    public class EQ2FilePathTests
    {
        /// <summary>
        /// Ends in a backslash, so appending an exe name gives that program's subkey.
        /// </summary>
        const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        // A new folder, holding Everquest2.exe when game is set and an eq2.ini of the given lines.
        static string Folder(bool game, params string[] ini)
        {
            // A new random name on each call gives each folder its own directory.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // An empty Everquest2.exe is enough; a folder without it is expected to be passed over
            // by the lookup.
            if (game) File.WriteAllText(Path.Combine(dir, "Everquest2.exe"), "");
            if (ini.Length > 0) File.WriteAllLines(Path.Combine(dir, "eq2.ini"), ini);
            return dir;
        }

        static void Store(string key, string name, string value)
        {
            // CreateSubKey also opens an existing key, so storing again overwrites the value.
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key)) k.SetValue(name, value);
        }

        // A tool whose own key already holds the given folder.
        static EQ2FilePath Tool(string dir, string filename)
        {
            string program = Path.GetRandomFileName();
            Store(@"SOFTWARE\EvvaRo\" + program, "RootPath", dir);
            return new EQ2FilePath(program, new FolderBrowserDialog(), filename);
        }

        // The updater's config file, found through the App Paths key.
        static string MapConfigFile()
        {
            string dir = Folder(false);
            // The empty name sets the key's default value, the updater's full exe path; the config
            // file is expected beside it.
            Store(AppPaths + "EQ2MAP_Updater.exe", "", Path.Combine(dir, "EQ2MAP_Updater.exe"));
            string cfg = Path.Combine(dir, "eq2map_config.cfg");
            // The second entry has no OptionValue, for the unknown-setting test.
            File.WriteAllText(cfg, "<Config><ConfigValues><OptionName>Interval</OptionName><OptionValue>30</OptionValue></ConfigValues>"
                                 + "<ConfigValues><OptionName>Empty</OptionName></ConfigValues></Config>");
            return cfg;
        }

        [Fact]
        public void FolderStoredUnderTheProgramsKeyWins()
        {
            string own = Folder(true);
            // EQ2Login also holds a valid game folder, yet the program's own key must still win.
            Store(@"SOFTWARE\EvvaRo\EQ2Login", "RootPath", Folder(true));
            Assert.Equal(own, Tool(own, null).Root);
        }

        [Fact]
        public void OtherKeysAreTriedInOrderAndTheFoundFolderIsStored()
        {
            string found = Folder(true), program = Path.GetRandomFileName();
            // EQ2Login's folder lacks Everquest2.exe, so it is skipped and MapIndexUpdater's
            // folder is chosen before App Paths is reached.
            Store(@"SOFTWARE\EvvaRo\EQ2Login", "RootPath", Folder(false));
            Store(@"SOFTWARE\EvvaRo\MapIndexUpdater", "RootPath", found);
            Store(AppPaths + "Everquest2.exe", "Path", Folder(true));

            Assert.Equal(found, new EQ2FilePath(program, new FolderBrowserDialog()).Root);
            // The found folder is expected to be written under the program's new key.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EvvaRo\" + program))
                Assert.Equal(found, k.GetValue("RootPath"));
        }

        [Fact]
        public void SkinAndSubfolderAreReadFromEq2Ini()
        {
            string dir = Folder(true, "cl_ui_skinname Fancy", "cl_ui_subdir MyUI");
            EQ2FilePath p = Tool(dir, null);
            Assert.Equal("Fancy", p.Skin);
            Assert.Equal("MyUI", p.Subdir);
            // eq2.ini is closed once read, so the game can write it again.
            File.WriteAllText(Path.Combine(dir, "eq2.ini"), "");
        }

        [Fact]
        public void Eq2IniRules()
        {
            // Traced: the tab-separated First is replaced by the later Second, and the value with
            // a space is ignored, giving Second; slashes around Custom are trimmed.
            EQ2FilePath p = Tool(Folder(true, "cl_ui_subdir \\Custom/", "cl_ui_skinname\tFirst",
                                           "cl_ui_skinname Second", "cl_ui_skinname Not This"), null);
            Assert.Equal("Second", p.Skin);
            Assert.Equal("Custom", p.Subdir);

            // Without eq2.ini the defaults are Default and UI.
            p = Tool(Folder(true), null);
            Assert.Equal("Default", p.Skin);
            Assert.Equal("UI", p.Subdir);
        }

        [Fact]
        public void ComposesTheUiFilePath()
        {
            string dir = Folder(true);
            // A folder holding no eq2.ini gets the default subfolder and skin between root and
            // file name.
            Assert.Equal(dir + @"\UI\Default\eq2ui.xml", Tool(dir, "eq2ui.xml").ToString());
        }

        [Fact]
        public void PartsAreTrimmedAndCloned()
        {
            // This constructor takes root, subfolder, skin and file name directly; a null file
            // name ends the path at the skin folder.
            EQ2FilePath p = new EQ2FilePath(@"C:\Games\EQ2\", "/UI/", @"\Default\", null);
            Assert.Equal(@"C:\Games\EQ2\UI\Default", p.ToString());

            p.Root = @"D:\EQ2\";
            p.Subdir = @"\Custom\";
            p.Skin = "Fancy/";
            p.FileName = @"\eq2ui.xml";
            // Changing p afterwards must not reach the clone.
            EQ2FilePath copy = (EQ2FilePath)p.Clone();
            p.Skin = "Other";
            Assert.Equal(@"D:\EQ2\Custom\Fancy\eq2ui.xml", copy.ToString());
        }

        [Fact]
        public void MapConfigReadsASetting()
        {
            MapConfigFile();
            using (EQ2MapConfig config = new EQ2MapConfig())
                Assert.Equal("30", config["Interval"]);
        }

        [Fact]
        public void MapConfigUnknownSettingThrowsAndDisposeWritesTheFileBack()
        {
            string cfg = MapConfigFile();
            EQ2MapConfig config = new EQ2MapConfig();
            Assert.Throws<KeyNotFoundException>(() => config["Missing"]);
            // A setting listed without a value counts as missing.
            Assert.Throws<KeyNotFoundException>(() => config["Empty"]);

            // Emptying the file shows that Dispose writes the held settings back, so the next
            // config reads 30 again.
            File.WriteAllText(cfg, "");
            config.Dispose();
            using (EQ2MapConfig again = new EQ2MapConfig())
                Assert.Equal("30", again["Interval"]);
        }
    }
}
