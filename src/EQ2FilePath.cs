/*
 * Finds a game install folder and its UI skin directory, and reads settings from an XML config
 * file that sits next to an updater program. EQ2MapConfig loads that XML when it is constructed,
 * looks up option values by name through its indexer, and writes the whole document back when
 * disposed. EQ2FilePath builds paths of the form root\subdir\skin[\file]. Its dialog-based
 * constructors first resolve the root through registry lookups or a folder prompt, then read the
 * skin name and subdir from the root's eq2.ini, filling in defaults where they are missing.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;
using EvvaRo.Utilities.EasyRegistry;

namespace EvvaRo.EQ2.FilePath
{

    public class EQ2MapConfig : IDisposable
    {
        protected System.Xml.XmlDocument xml;
        protected string filepath;
        protected bool Modified = false;

        #region IDisposable Support
        /// <summary>
        /// Keeps Dispose from running its cleanup, and so Write, more than once.
        /// </summary>
        private bool   disposed = false; // To detect redundant calls

        public EQ2MapConfig()
	    {
            // The updater's executable path is read from the default value of its App Paths key,
            // with a fixed install path as the fallback; the config file is taken from that
            // executable's folder.
            using (EasyRegistry reg = new EasyRegistry(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\EQ2MAP_Updater.exe"))
            {
                string filename = reg.GetValue("", @"C:\Program Files\EQ2MAP Updater\EQ2MAP_Updater.exe");
                FileInfo fileinfo = new FileInfo(filename);
                FileInfo config = new FileInfo(fileinfo.Directory.FullName + @"\eq2map_config.cfg");
                this.filepath = config.FullName;
                this.xml = new System.Xml.XmlDocument();
                // With no resolver set, Load fetches no external DTDs or entities.
                this.xml.XmlResolver = null;
                // Load throws if the config file is missing or is not well-formed XML, so
                // construction fails.
                this.xml.Load(filepath);
            }
	    }

        /// <summary>
        /// Overwrites the config file with the entire in-memory document in UTF-8.
        /// </summary>
        protected void Write()
        {
            XmlTextWriter w = new XmlTextWriter(filepath,Encoding.UTF8);
            xml.WriteTo(w);
            w.Close();
        }
        
		public string this[string setting]
		{
			get
			{
				XmlElement root = xml.DocumentElement;

                // For setting "Zoom" the query is //ConfigValues[OptionName="Zoom"], which takes
                // the first match anywhere in the document.
                XmlNode node = root.SelectSingleNode(string.Format(@"//ConfigValues[OptionName=""{0}""]", setting));
                // A missing element or a missing OptionValue child gives a null node, so the
                // member access throws NullReferenceException; that is caught below and reported
                // as KeyNotFoundException.
                try
                {
                    node = node.SelectSingleNode("OptionValue");
                    return node.InnerText;
                }
                catch ( System.SystemException e)
                {
                    throw new KeyNotFoundException(setting + ": Key Not Found", e);
                }
			}
		}

        /// <summary>
        /// Only the explicit Dispose path writes the file; the finalizer path writes nothing but
        /// still marks the object disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Write();
                }

            }
            this.disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~EQ2MapConfig()
        {
            Dispose(false);
        }
        #endregion
    }


    public class EQ2FilePath : ICloneable
    {
        protected string path;
        protected string subdir = null;
        protected string skinname = null;
        protected string filename = null;

        /// <summary>
        /// Every part is stripped of outer slashes so that ToString can join them with single
        /// backslashes.
        /// </summary>
        public EQ2FilePath( string path, string subdir
                              , string skinname, string filename )
        {
            this.path     = strip_slash(path);
            this.subdir   = strip_slash(subdir);
            this.skinname = strip_slash(skinname);
            this.filename = strip_slash(filename);
        }
        public EQ2FilePath(string program_name, FolderBrowserDialog folders)
        {
            this.path = UserPath(program_name,folders);

            // Find Skin
            string file_eq2 = path + "\\eq2.ini";
            // Each line is split on spaces and tabs, and only lines with exactly two tokens are
            // used, e.g. "cl_ui_skinname  Dark" sets skinname to "Dark"; a later line overrides an
            // earlier one.
            if (File.Exists(file_eq2))
            {
                StreamReader r = File.OpenText(file_eq2);
                for (string input = r.ReadLine(); input != null; input = r.ReadLine())
                {
			        char[] separator = new char[2] {' ', '\t'};
                    String[] words = input.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                    if (words.GetLength(0) == 2)
                    {
                        switch (words[0])
                        {
                            case "cl_ui_skinname":
                                // The skin name is stored as read, while the subdir is
                                // slash-stripped.
                                this.skinname = words[1];
                                break;

                            case "cl_ui_subdir":
                                this.subdir = strip_slash(words[1]);
                                break;
                        }
                    }
                }
                r.Close();
            }
            // Ugh, let's just not spill beer on us here
            if (this.skinname == null) this.skinname = "Default";
            if (this.subdir == null) this.subdir = "UI";
        }
        public EQ2FilePath(string program_name, 
                           FolderBrowserDialog folders,
                           string filename)
                : this(program_name, folders)
        {
            // Assigned directly, so the file name is not slash-stripped here, unlike in the
            // FileName setter.
            this.filename = filename;
        }

        public string Skin
        {
            get { return this.skinname; }
            set { this.skinname = strip_slash(value); }
        }
        public string Subdir
        {
            get { return this.subdir; }
            set { this.subdir = strip_slash(value); }
        }
        public string Root
        {
            get { return this.path; }
            set { this.path = strip_slash(value); }

        }
        public string FileName
        {
            get { return this.filename; }
            set { this.filename = strip_slash(value); }
        }
        public override string ToString()
        {
            // With root "C:\Game", subdir "UI", skin "Default" and no file this gives
            // "C:\Game\UI\Default"; with file "a.xml" it gives "C:\Game\UI\Default\a.xml".
            return (this.filename == null) ? string.Format("{0}\\{1}\\{2}" , path,subdir,skinname) :
                                     string.Format("{0}\\{1}\\{2}\\{3}", path, subdir, skinname, filename);
        }

        private string strip_slash(string s)
        {            
            // Trim removes any run of / or \ at either end, e.g. "\UI/" becomes "UI", while inner
            // separators stay.
            return (s == null) ? null : s.Trim('/','\\');
        }

        /// <summary>
        /// The program's own stored RootPath is tried first, then the four other keys in order; a
        /// candidate is valid only when Everquest2.exe exists inside it.
        /// </summary>
        private string UserPath(string progname , FolderBrowserDialog folders)
        {
            // See if the User already has this propgram configured him in RegUserPath 
            RegKey RegUserPath = new RegKey("SOFTWARE\\EvvaRo\\" + progname, "RootPath");
            
            // Look if we have EQLogin configured or EQUpdater Configured
            RegKey[] RootPaths = 
            {
                new RegKey("SOFTWARE\\EvvaRo\\EQ2Login", "RootPath"),
                new RegKey("SOFTWARE\\EvvaRo\\MapIndexUpdater", "RootPath"),
                new RegKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Everquest2.exe","Path"),
                new RegKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LaunchPad.exe","Path")
            };

            EasyRegistry UserReg = new EasyRegistry(Registry.LocalMachine, RegUserPath.key, true);
            String path;
            try {
                // See if a path was already stored in registry for this prog
                path = UserReg.GetValue(RegUserPath.name, @"C:\Program Files\Sony\EverQuest II");
                // If not  look at other programs in registry to see if they had a path
                if (!File.Exists(path + "\\Everquest2.exe"))
                {
                    // The first key whose path holds the executable wins; if none does, path keeps
                    // the last key's value and the prompt loop below takes over.
                    foreach (RegKey x in RootPaths)
                    {
                        using (EasyRegistry reg1 = new EasyRegistry(Registry.LocalMachine, x.key))
                        {
                            path = reg1.GetValue(x.name, @"C:\Program Files\Sony\EverQuest II");
                            if (File.Exists(path + "\\Everquest2.exe")) break;
                        }
                    }
                }

                // If we are still don't have a valid path
                //  Make them select a folder
                while (!File.Exists(path + "\\Everquest2.exe"))
                {
                    string msg = "Everquest II Not Installed in Expected Folder\n\n";
                    msg += String.Format(@"Can't Find {0}\{1}", path, @"Everquest2.exe");
                    MessageBox.Show(msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    DialogResult ret = folders.ShowDialog();
                    // Cancelling aborts the whole lookup, so the constructor throws
                    // FileNotFoundException.
                    if (ret == DialogResult.Cancel) throw new System.IO.FileNotFoundException();
                    path = folders.SelectedPath;
                }
                // Ok, We now have a valid path so lets commit it to registry
                UserReg.SetValue(RegUserPath.name, path);
                return path;
            }
            finally {
                // Runs on success as well as on exceptions, including a cancelled prompt.
                if (UserReg != null) UserReg.Dispose();
            }
        }
        
        #region ICloneable Members

        public object Clone()
        {
            // Goes through the trimming constructor, but the fields are already trimmed, so the
            // copy matches.
            return new EQ2FilePath(path, subdir, skinname, filename);
        }

        #endregion

        /// <summary>
        /// Pairs a registry subkey path with the name of the value read from it.
        /// </summary>
        struct RegKey
        {
            public string key;
            public string name;
            public RegKey(string key, string name)
            {
                this.key = key;
                this.name = name;
            }
        }

       
    }

}
