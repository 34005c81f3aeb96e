// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which no package serves.
// It holds only the members the updater calls; Save() writes the shortcut's fields as plain text
// to the path the shortcut was created with, where the real library writes a .lnk file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new IWshShortcut(pathLink);
        }
    }

    public class IWshShortcut
    {
        private readonly string _path;

        public IWshShortcut(string path)
        {
            _path = path;
        }

        public string Arguments { get; set; }
        public string TargetPath { get; set; }
        public int WindowStyle { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            File.WriteAllLines(_path, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "WorkingDirectory=" + WorkingDirectory,
                "WindowStyle=" + WindowStyle,
                "Description=" + Description
            });
        }
    }
}
