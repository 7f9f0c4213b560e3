using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Settings;
using AldeVel.Services;
using Valvavel.Utils.Configuration;
using Valvavel.Utils.Connection;
using Valvavel.Utils.Conversion;
using Valvavel.Utils.Json;
using Valvavel.Utils.Tools.NetWork;
using Xunit;

namespace Valvavel.Tests
{
    public class UtilsTests : IDisposable
    {
        private readonly DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "valvavel-" + Guid.NewGuid()));

        public void Dispose()
        {
            folder.Delete(true);
        }

        [Fact]
        public void AnImageIsConvertedToTheAskedFormatAndSizeForEachFitAndARotation()
        {
            // 400x200, red with a blue strip along its left edge.
            FileInfo source = new FileInfo(Path.Combine(folder.FullName, "source.png"));
            using (Bitmap bitmap = new Bitmap(400, 200))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Red);
                g.FillRectangle(Brushes.Blue, 0, 0, 100, 200);
                bitmap.Save(source.FullName, ImageFormat.Png);
            }

            // fit, rotation, size expected, the point that shows the strip was kept or cut, blue or not
            var cases = new[]
            {
                (FitModes.Meet, 0, new Size(100, 50), new Point(5, 25), true),
                (FitModes.Fill, 0, new Size(100, 100), new Point(5, 50), true),
                (FitModes.Crop, 0, new Size(100, 100), new Point(5, 50), false),
                (FitModes.Meet, 90, new Size(50, 100), new Point(25, 95), true),
            };
            foreach (var (fit, rotation, size, point, blue) in cases)
            {
                FileInfo result = ImageConversion.ConvertImage(source, new FileInfo(Path.Combine(folder.FullName, fit + "-" + rotation + ".jpg")), ImageFormat.Jpeg, 100, 100, 90, rotation, fit);

                using (Bitmap image = new Bitmap(result.FullName))
                {
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                    Assert.Equal(size, image.Size);
                    Color pixel = image.GetPixel(point.X, point.Y);
                    Assert.Equal(blue, pixel.B > pixel.R);
                }
            }
        }

        [ConfigName("UtilsTests")]
        public class TestConfiguration : BaseConfiguration<TestConfiguration>
        {
            public string Host { get; set; }
            public TimeSpan Interval { get; set; }
        }

        [Fact]
        public void AConfigurationIsSavedInTheConfigFolderAndLoadedBackAndServerSettingsKeepTheirTypes()
        {
            new TestConfiguration { Host = "server.example", Interval = TimeSpan.FromMinutes(90) }.Save();

            string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TestConfiguration).BaseType.Assembly.CodeBase).LocalPath), "config", "UtilsTests.config");
            Assert.Contains("\"01:30:00\"", File.ReadAllText(file));
            TestConfiguration loaded = TestConfiguration.Load();
            File.Delete(file);
            Assert.Equal("server.example", loaded.Host);
            Assert.Equal(TimeSpan.FromMinutes(90), loaded.Interval);

            ServerConnectionSettings server = new ServerConnectionSettings { Settings = new BaseSettings() };
            Assert.Equal(80, server.Port);
            server.Port = 8443;
            server.UseCustomProxy = true;
            ServerConnectionSettings copy = new ServerConnectionSettings { Settings = new BaseSettings(server.Settings.Data) };
            Assert.Equal(8443, copy.Port);
            Assert.True(copy.UseCustomProxy);
            Assert.Equal("int", copy.Settings.GetSetting("Port", "ServerConnection").Type);
        }

        // The media storage a server hands in; the export only reads files from it.
        private class TestStorage : ICoreMediaStorage
        {
            public List<string> Read = new List<string>();

            public Stream GetFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category)
            {
                Read.Add(siteIdentifier + "/" + identifier + extension + " " + category);
                return identifier == "gone" ? null : new MemoryStream(new byte[] { 1, 2, 3 });
            }

            public void AddFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category, FileInfo sourceFile) => throw new NotSupportedException();
            public void AddFolder(string identifier, string extension, string siteIdentifier, MediaStorageCategories category, DirectoryInfo sourceFolder) => throw new NotSupportedException();
            public FileInfo ZipFolder(string identifier, string siteIdentifier, MediaStorageCategories category) => throw new NotSupportedException();
            public void AddFile(FileInfo sourceFile, string folder) => throw new NotSupportedException();
            public void DeleteFile(string identifier, string extension, string siteIdentifier, MediaStorageCategories category) => throw new NotSupportedException();
            public FileInfo GetLocalFileInfo(string identifier, string extension, string siteIdentifier, MediaStorageCategories category) => throw new NotSupportedException();
            public string GetMediaUrl(string identifier, string extension, string siteIdentifier, MediaStorageCategories category) => throw new NotSupportedException();
            public DateTime GetLastWriteTime(string identifier, string extension, string siteIdentifier, MediaStorageCategories category) => throw new NotSupportedException();
            public bool Exist(string identifier, string extension, string siteIdentifier, MediaStorageCategories category) => throw new NotSupportedException();
            public string GetFolderUrl(MediaStorageCategories category) => throw new NotSupportedException();
            public string GetRootFolderUrl(bool relativePath) => throw new NotSupportedException();
            public bool MoveMedia(string identifier, string extension, string siteIdentifier, string oldSiteIdentifier) => throw new NotSupportedException();
            public bool CopyMedia(string oldIdentifier, string oldExtension, string oldSiteIdentifier, string identifier, string extension, string siteIdentifier) => throw new NotSupportedException();
            public bool RenameMedia(string identifier, string extension, string siteIdentifier, string newIdentifier, string newExtension) => throw new NotSupportedException();
            public bool RenameThumbnail(string identifier, string extension, MediaStorageCategories category, string newIdentifier) => throw new NotSupportedException();
            public void DeleteFolder(string identifier, string siteIdentifier, MediaStorageCategories category) => throw new NotSupportedException();
            public List<string> GetRelativeFilePaths(string identifier, string siteIdentifier, MediaStorageCategories category) => throw new NotSupportedException();
        }

        [Fact]
        public void AnExportZipsTheMediaFilesAndTheResourcesJson()
        {
            TestStorage storage = new TestStorage();
            Media media = new Media { Id = 1, Identifier = "m1", Name = "Logo", Extension = ".png", OwnerSiteIdentifier = "site", Size = 3 };
            Layer layer = new Layer { Id = 2, Identifier = "l1", Name = "Channel" };

            Dictionary<string, string> entries = new Dictionary<string, string>();
            using (Stream export = ExportHelper.Export(storage, folder, new List<Resource> { media, layer, media, null }, config: new { volume = 5 }))
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(export))
            {
                foreach (Ionic.Zip.ZipEntry entry in zip.Entries.Where(e => !e.IsDirectory))
                {
                    using (StreamReader reader = new StreamReader(entry.OpenReader()))
                        entries.Add(entry.FileName, reader.ReadToEnd());
                }
            }

            Assert.Equal(new[] { "site/m1.png Assets" }, storage.Read);
            Assert.Equal("\u0001\u0002\u0003", entries["media/m1.png"]);
            Assert.Contains("\"volume\": 5", entries["config.json"]);
            Assert.Single(entries, e => e.Key.StartsWith("Media/") && e.Value.Contains("\"Logo\""));
            Assert.Single(entries, e => e.Key.StartsWith("Layers/") && e.Value.Contains("\"Channel\""));
            Assert.Equal(4, entries.Count);
        }

        [Fact]
        public void AnExportLeavesOutAMediaFileTheStorageDoesNotHold()
        {
            Media gone = new Media { Id = 3, Identifier = "gone", Name = "Gone", Extension = ".png", OwnerSiteIdentifier = "site", Size = 3 };
            using (Stream export = ExportHelper.Export(new TestStorage(), folder, new List<Resource> { gone }))
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(export))
            {
                Assert.Single(zip.Entries, e => e.FileName.StartsWith("Media/"));
                Assert.DoesNotContain(zip.Entries, e => e.FileName.StartsWith("media/"));
            }
        }

        [Fact]
        public void NetworkInfoListsThisMachinesInterfacesAndNoProxyIsSet()
        {
            string ip = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();

            Assert.Equal(ip, NetworkInfo.Instance.GetNetworkInterfase(ip));

            Assert.False(ProxyUtils.HasProxy);
            Assert.False(ProxyUtils.BypassOnLocal);
            Assert.Equal("", ProxyUtils.ProxyUrl);
        }
    }
}
