using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvvaRo.EQ2.FilePath.Example
{
    // Usage: Example <program name> [<file name> [<setting name>]]
    // Prints the UI path that the library composes for a tool, and a setting of the map
    // updater's config. An empty file name ("") skips the file name.
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Example <program name> [<file name> [<setting name>]]");
                return 2;
            }
            try
            {
                // Where the game's folder is not found, this shows a warning box and a folder dialog.
                EQ2FilePath path = (args.Length > 1 && args[1] != "")
                    ? new EQ2FilePath(args[0], new FolderBrowserDialog(), args[1])
                    : new EQ2FilePath(args[0], new FolderBrowserDialog());
                Console.WriteLine("Path:      " + path);
                Console.WriteLine("Skin:      " + path.Skin);
                Console.WriteLine("Subfolder: " + path.Subdir);

                if (args.Length > 2)
                {
                    using (EQ2MapConfig config = new EQ2MapConfig())
                    {
                        Console.WriteLine(args[2] + ": " + config[args[2]]);
                    }
                }
                return 0;
            }
            catch (FileNotFoundException e)
            {
                Console.Error.WriteLine("File not found: " + e.Message);
                return 1;
            }
            catch (KeyNotFoundException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
