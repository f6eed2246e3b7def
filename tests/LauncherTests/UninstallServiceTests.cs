/*
 * Each test builds a fake installation under its own temporary folder and calls Remove with
 * keepExtraFiles set. Tests that leave the folder behind delete it themselves.
 */
using LauncherRenbeviaInstaller;
using System;
using System.IO;
using Xunit;

namespace LauncherTests;
public sealed class UninstallServiceTests {
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets a folder of its own.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "uninstall-" + Guid.NewGuid().ToString("N"));

    private void Install(params string[] listed) {
        // Parent folders are created first. The same relative paths become the manifest's lines.
        foreach (var file in listed) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_root, file))!); File.WriteAllText(Path.Combine(_root, file), "x"); }
        File.WriteAllLines(Path.Combine(_root, UninstallService.ManifestName), listed);
    }

    [Fact]
    public void KeepsAdditionalFilesAndRemovesEmptiedFolders() {
        Install("game.exe", Path.Combine("data", "items.bin"), Path.Combine("data", "maps", "map1.bin"));
        File.WriteAllText(Path.Combine(_root, "screenshot.png"), "mine");
        // screenshot.png is the only unlisted file, so it is the one file counted as kept. data
        // and data/maps become empty and are deleted.
        Assert.Equal(1, UninstallService.Remove(_root, true));
        Assert.Equal([Path.Combine(_root, "screenshot.png")], Directory.GetFileSystemEntries(_root));
        Directory.Delete(_root, true);
    }

    [Fact]
    public void RemovesRootWhenOnlyInstalledFiles() {
        Install("game.exe", Path.Combine("data", "items.bin"));
        // With no unlisted files the count is 0 and root itself is removed.
        Assert.Equal(0, UninstallService.Remove(_root, true));
        Assert.False(Directory.Exists(_root));
    }

    [Fact]
    public void WithoutManifestDeletesNothing() {
        Install("game.exe");
        File.Delete(Path.Combine(_root, UninstallService.ManifestName));
        // Once the manifest is gone, Remove throws before touching anything, so game.exe survives.
        Assert.Throws<FileNotFoundException>(() => UninstallService.Remove(_root, true));
        Assert.True(File.Exists(Path.Combine(_root, "game.exe")));
        Directory.Delete(_root, true);
    }
}
