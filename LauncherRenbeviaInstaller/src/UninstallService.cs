using System;
using System.IO;

namespace LauncherRenbeviaInstaller
{
    /// <summary>
    /// Removes an installation by its manifest, root/installed-files.txt: one path relative to root
    /// a line, written when the game was installed.
    /// </summary>
    public static class UninstallService
    {
        public const string ManifestName = "installed-files.txt";

        /// <summary>
        /// With keepExtraFiles, deletes the listed files, the manifest and the folders left empty
        /// (root too), and returns how many files remain under root; without it, deletes root whole
        /// and returns 0. Without a manifest nothing is deleted and it throws.
        /// </summary>
        public static int Remove(string root, bool keepExtraFiles)
        {
            string manifest = Path.Combine(root, ManifestName);
            if (!File.Exists(manifest))
            {
                throw new FileNotFoundException("A lista de arquivos instalados (" + ManifestName + ") não foi encontrada nesta pasta. Nenhum arquivo foi removido.", manifest);
            }
            if (!keepExtraFiles)
            {
                Directory.Delete(root, true);
                return 0;
            }
            foreach (string line in File.ReadAllLines(manifest))
            {
                string path = Path.Combine(root, line.Trim());
                if (line.Trim().Length > 0 && File.Exists(path)) File.Delete(path);
            }
            File.Delete(manifest);

            // Longer paths first, so each folder is looked at after the folders inside it.
            string[] folders = Directory.GetDirectories(root, "*", SearchOption.AllDirectories);
            Array.Sort(folders, delegate(string a, string b) { return b.Length.CompareTo(a.Length); });
            foreach (string folder in folders)
            {
                if (Directory.GetFileSystemEntries(folder).Length == 0) Directory.Delete(folder);
            }
            int kept = Directory.GetFiles(root, "*", SearchOption.AllDirectories).Length;
            if (Directory.GetFileSystemEntries(root).Length == 0) Directory.Delete(root);
            return kept;
        }
    }
}
