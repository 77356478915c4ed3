// Stand-in for the native file dialogs behind the namespace SFB: the save dialog answers a path in
// the folder that SFB_SAVE_DIR names, or "" (as a cancelled dialog does) when it is not set.
using System;
using System.IO;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            var carpeta = Environment.GetEnvironmentVariable("SFB_SAVE_DIR");
            return string.IsNullOrEmpty(carpeta) ? "" : Path.Combine(carpeta, defaultName + "." + extension);
        }
    }
}
