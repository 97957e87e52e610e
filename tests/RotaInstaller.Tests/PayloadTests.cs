using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace RotaInstaller.Tests
{
    public class PayloadTests
    {
        [Fact]
        public void InstallerEmbedsAppZipUnderTheNameExtractAppFilesReads()
        {
            // Loaded by path and read without touching its types, since WPF does not load here.
            Assembly installer = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "RotaInstaller.dll"));
            using Stream? stream = installer.GetManifestResourceStream("RotaInstaller.Resources.app.zip");
            Assert.NotNull(stream);

            using ZipArchive archive = new ZipArchive(stream);
            Assert.NotNull(archive.GetEntry("rota_pos.exe"));
        }
    }
}
