/*
 * Packs resources into a zip stream. Export drops null and repeated models, and ExportResource
 * writes each one as a JSON file into a fresh temporary folder. For a media resource,
 * ExportMediaResource also fetches its file, either from ICoreMediaStorage when serverMediaUrl is
 * null or over HTTP from serverMediaUrl, through DownloadFile. Two shared lists collect the work:
 * jsonFiles holds pairs of file path and archive folder, and mediaFiles holds media paths. Export
 * then zips both lists, plus an optional config.json, into tempRoot/export.zip. It removes the
 * temporary folder and returns a read stream on the zip.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Design.PluralizationServices;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Services;
using Valvavel.Utils.Conversion;

namespace Valvavel.Utils.Json
{
    public class ExportHelper
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger(typeof(ExportHelper));
        /// <summary>
        /// An en-US pluralizer that turns a type name into the archive folder for its JSON files;
        /// for example "Article" becomes "Articles".
        /// </summary>
        private static PluralizationService pluralizationService = PluralizationService.CreateService(new System.Globalization.CultureInfo("en-US"));

        /// <summary>
        /// The caller owns the returned stream. export.zip stays in tempRoot until the next export
        /// deletes it. With sync true no media files are fetched, and a serverMediaUrl of
        /// "EXCLUDE_MEDIA" skips them as well.
        /// </summary>
        public static Stream Export(ICoreMediaStorage coreMediaStorage, DirectoryInfo tempRoot, List<Resource> models, bool sync = false, string serverMediaUrl = null, dynamic config = null, bool useScmfFormat = false)
        {
            var mediaFiles = new List<string>();
            var jsonFiles = new List<Tuple<string, string>>();
            // A GUID-named folder keeps this export's working files apart, so that the single
            // recursive delete at the end removes all of them.
            var tempFolder = new DirectoryInfo(Path.Combine(tempRoot.FullName, Guid.NewGuid().ToString()));
            tempFolder.Create();
            // The zip sits outside the temporary folder, so it survives the cleanup; any older
            // copy is deleted first so that Save writes a fresh archive.
            var targetFilePath = Path.Combine(tempRoot.FullName, "export.zip");
            var zipFile = new FileInfo(targetFilePath);
            if (zipFile.Exists)
                zipFile.Delete();

            // Drops nulls, then keeps the first model for each Id + Identifier key; two models
            // with Id 5 and Identifier "abc" both give "5abc", and only the first is exported.
            var allModels = models.Where(a => a != null).GroupBy(a => a.Id + a.Identifier).Select(g => g.First()).ToList();
            var totalCount = allModels.Count;
            var count = 1;
            foreach (var model in allModels)
            {
                if (model != null)
                {
                    // The runtime type name, not the declared type, becomes the resource name and
                    // so the archive folder after pluralizing.
                    var modelType = model.GetType().Name;
                    log.Info($"Exporting resource {count}/{totalCount}");
                    ExportResource(coreMediaStorage, model, modelType, jsonFiles, tempFolder, mediaFiles, sync, serverMediaUrl, useScmfFormat);
                    // Used only for the 1-based progress log, for example "Exporting resource
                    // 3/10".
                    count++;
                }
            }

            FileInfo config_file = null;
            // The config is written only when one is given, and it goes to the zip root through
            // the "" folder name.
            if (config != null)
            {
                var configText = JsonConvert.SerializeObject(config, Formatting.Indented);
                config_file = new FileInfo(Path.Combine(tempFolder.FullName, "config.json"));
                File.WriteAllText(config_file.FullName, configText);
            }

            using (var zip = new Ionic.Zip.ZipFile())
            {
                // Switches to Zip64 only when the archive exceeds the classic zip limits on size
                // or entry count.
                zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;
                if (config_file != null)
                {
                    zip.AddFile(config_file.FullName, "");
                }
                foreach (var jsonFile in jsonFiles)
                {
                    // Item2 is the folder inside the archive, so each JSON file, named by a GUID,
                    // lands in its type's plural folder.
                    zip.AddFile(jsonFile.Item1, jsonFile.Item2);
                }
                foreach (var mediaFile in mediaFiles)
                {
                    // Every media file, plain or .scmf, goes into one flat "media" folder in the
                    // archive.
                    zip.AddFile(mediaFile, "media");
                }
                zip.Save(zipFile.FullName);
            }
            // Refresh updates the FileInfo so it reflects the file just saved before the stream is
            // opened.
            zipFile.Refresh();

            // This is safe only after Save, because the zip entries are read from files inside
            // this folder.
            tempFolder.Delete(true);

            return zipFile.OpenRead();
        }

        /// <summary>
        /// Wraps the single model in a one-element list and hands it to the list overload.
        /// </summary>
        public static Stream Export(ICoreMediaStorage coreMediaStorage, DirectoryInfo tempRoot, Resource model, string resourceName, bool sync = false, string serverMediaUrl = null, dynamic config = null, bool useScmfFormat = false)
        {
            return Export(coreMediaStorage, tempRoot, new List<Resource> { model }, sync, serverMediaUrl, config, useScmfFormat);
        }

        /// <summary>
        /// ExportResource calls this with writeJson false because it writes the model's JSON
        /// itself. With writeJson true, the media's JSON is also written and filed under the
        /// pluralized "media" folder.
        /// </summary>
        private static void ExportMediaResource(ICoreMediaStorage coreMediaStorage, List<string> mediaFiles, List<Tuple<string, string>> jsonFiles, DirectoryInfo tempFolder, Media media, bool sync, string serverMediaUrl, bool useScmfFormat, bool writeJson = true)
        {

            if (media == null)
                return;

            if (!sync)
            {
                if (useScmfFormat)
                {
                    // In SCMF mode each media becomes its own zip holding identifier.json, the
                    // asset under media/ and thumbnails under thumbnails/media/.
                    if (serverMediaUrl != "EXCLUDE_MEDIA")
                    {
                        var destinationFile = new FileInfo(Path.Combine(tempFolder.FullName, media.Identifier + ".scmf"));
                        var mediaFilesFolder = new DirectoryInfo(Path.Combine(tempFolder.FullName, Guid.NewGuid().ToString()));
                        mediaFilesFolder.Create();
                        var assetsFolder = new DirectoryInfo(Path.Combine(mediaFilesFolder.FullName, "media"));
                        assetsFolder.Create();
                        var thumbnailsFolder = new DirectoryInfo(Path.Combine(mediaFilesFolder.FullName, "thumbnails", "media"));
                        thumbnailsFolder.Create();
                        File.WriteAllText(Path.Combine(mediaFilesFolder.FullName, media.Identifier + ".json"), JsonConvert.SerializeObject(media));
                        
                        // A second media with the same Identifier maps to the same .scmf path, so
                        // it is not downloaded again.
                        if (mediaFiles.Any(a => a == destinationFile.FullName))
                        {
                            log.Info($"Ignore download of media {media.Name} since its file is already in the media file list");
                            return;
                        }

                        var path = Path.Combine(assetsFolder.FullName, media.Identifier + media.Extension);
                        var mediaIdentifier = media.Identifier;
                        var mediaOwnerSiteIdentifier = media.OwnerSiteIdentifier;

                        // For a shortcut, the identifier and owner site come from MediaUrl. For
                        // ".../siteA/x/abc.jpg", the reversed segments are "abc.jpg", "x",
                        // "siteA", giving identifier "abc" and owner "siteA". The URL needs at
                        // least three segments.
                        if (media.IsShortcut && media.MediaUrl != null)
                        {
                            var list = media.MediaUrl.Split('/').Reverse().ToList();
                            mediaIdentifier = list[0].Split('.')[0];
                            mediaOwnerSiteIdentifier = list[2];
                        }

                        // includeThumbnail is true, so the thumbnails are written beside the asset
                        // folder, under thumbnails/media in mediaFilesFolder.
                        DownloadFile(coreMediaStorage, serverMediaUrl, path, media.Name, mediaIdentifier, media.Extension, mediaOwnerSiteIdentifier, media.Size, true);

                        // Children go into the same assets folder under their own identifiers, but
                        // they take the owner site of the media itself, not the site resolved from
                        // a shortcut.
                        foreach (var child in media.Children)
                        {
                            var childPath = Path.Combine(assetsFolder.FullName, child.Identifier + child.Extension);
                            DownloadFile(coreMediaStorage, serverMediaUrl, childPath, child.Name, child.Identifier, child.Extension, media.OwnerSiteIdentifier, child.Size, true);
                        }

                        using (var zip = new Ionic.Zip.ZipFile())
                        {
                            zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;
                            // DotNetZip adds the folder's contents, so the .scmf holds the JSON,
                            // media/ and thumbnails/ at its root.
                            zip.AddDirectory(mediaFilesFolder.FullName);
                            zip.Save(destinationFile.FullName);
                        }
                        // Registering the .scmf makes Export place it under "media" in the outer
                        // zip.
                        mediaFiles.Add(destinationFile.FullName);
                    }
                }
                else if (media.Size > 0 && serverMediaUrl != "EXCLUDE_MEDIA")
                {

                    // The plain file is named Identifier + Extension in the temporary folder, and
                    // that path is the key used to skip repeats.
                    var mediaFile = Path.Combine(tempFolder.FullName, media.Identifier + media.Extension);
                    if (mediaFiles.Any(a => a == mediaFile))
                    {
                        log.Info($"Ignore download of media {media.Name} since its file is already in the media file list");
                        return;
                    }

                    var mediaIdentifier = media.Identifier;
                    var mediaOwnerSiteIdentifier = media.OwnerSiteIdentifier;

                    if (media.IsShortcut && media.MediaUrl != null)
                    {
                        var list = media.MediaUrl.Split('/').Reverse().ToList();
                        mediaIdentifier = list[0].Split('.')[0];
                        mediaOwnerSiteIdentifier = list[2];
                    }

                    DownloadFile(coreMediaStorage, serverMediaUrl, mediaFile, media.Name, mediaIdentifier, media.Extension, mediaOwnerSiteIdentifier, media.Size, false);

                    // A download that failed was only logged; the export goes on without the file.
                    if (File.Exists(mediaFile))
                        mediaFiles.Add(mediaFile);
                }
            }
            
            if (writeJson)
            {
                var mediaJson = JsonConvert.SerializeObject(media, Formatting.Indented);
                var mediaResourceName = pluralizationService.Pluralize("media");
                // A GUID file name keeps JSON files from colliding even when two media share a
                // name.
                var mediaJsonFile = new FileInfo(Path.Combine(tempFolder.FullName, Guid.NewGuid() + ".json"));
                if (mediaJsonFile.Exists)
                    mediaJsonFile.Delete();
                File.WriteAllText(mediaJsonFile.FullName, mediaJson);
                jsonFiles.Add(new Tuple<string, string>(mediaJsonFile.FullName, mediaResourceName));
            }
        }

        /// <summary>
        /// Returns false only when the HTTP path finds no thumbnail; otherwise it returns true.
        /// Thumbnail paths take the part of filePath before the first "media\\". For example,
        /// "C:\t\g\media\abc.jpg" gives "C:\t\g\thumbnails\media\abc.png".
        /// </summary>
        private static bool DownloadFile(ICoreMediaStorage coreMediaStorage, string serverMediaUrl, string filePath, string mediaName, string mediaIdentifier, string mediaExtension, string mediaOwnerSiteIdentifier, long mediaSize, bool includeThumbnail = true)
        {
            if (serverMediaUrl == null)
            {
                if (mediaSize > 0)
                {
                    // A missing asset stream is skipped, so the export continues without that
                    // file.
                    var mediaStream = coreMediaStorage.GetFile(mediaIdentifier, mediaExtension, mediaOwnerSiteIdentifier, MediaStorageCategories.Assets);
                    if (mediaStream != null)
                        StreamFileToPath(filePath, mediaName, mediaIdentifier, mediaOwnerSiteIdentifier, mediaStream);
                }

                if (includeThumbnail)
                {
                    // Two thumbnails are copied from storage: identifier.png and
                    // identifier_300.png.
                    var mediaThumbnailStream = coreMediaStorage.GetFile(mediaIdentifier, ".png", mediaOwnerSiteIdentifier, MediaStorageCategories.Thumbnails);
                    var targetPath = Path.Combine(filePath.Split(new[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + ".png");
                    if (mediaThumbnailStream != null)
                        StreamFileToPath(targetPath, mediaName, mediaIdentifier, mediaOwnerSiteIdentifier, mediaThumbnailStream);
                }

                if (includeThumbnail)
                {
                    var mediaThumbnailStream = coreMediaStorage.GetFile(mediaIdentifier + "_300", ".png", mediaOwnerSiteIdentifier, MediaStorageCategories.Thumbnails);
                    var targetPath = Path.Combine(filePath.Split(new[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + "_300.png");
                    if (mediaThumbnailStream != null)
                        StreamFileToPath(targetPath, mediaName, mediaIdentifier, mediaOwnerSiteIdentifier, mediaThumbnailStream);
                }
            }
            else
            {
                //Try to download from the regular server

                if (!serverMediaUrl.EndsWith("/"))
                    serverMediaUrl += "/";

                if (mediaSize > 0)
                {
                    // Builds base/owner/identifier+extension, for example "base/siteA/abc.jpg";
                    // the trailing slash added above keeps the parts from running together.
                    var url = serverMediaUrl + mediaOwnerSiteIdentifier + "/" + mediaIdentifier + mediaExtension;
                    log.Info($"About to start download of media {mediaName} from url {url}");
                    DownloadFileFromUrl(filePath, mediaName, url);
                }

                if (includeThumbnail)
                {
                    // Tries the 350x197 thumbnail first and the 320x1000 one second, both saved to
                    // one temporary _tmp.png path.
                    var thumbUrl = serverMediaUrl + mediaOwnerSiteIdentifier + "/" + mediaIdentifier + "_thumbnail_350x197.png";
                    log.Info($"About to start download of media thumbnail {mediaName} from url {thumbUrl}");
                    
                    var tmpTargetPath = new FileInfo(Path.Combine(filePath.Split(new[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + "_tmp.png"));
                    var downloaded = DownloadFileFromUrl(tmpTargetPath.FullName, mediaName, thumbUrl);
                    if (!downloaded)
                    {
                        thumbUrl = serverMediaUrl + mediaOwnerSiteIdentifier + "/" + mediaIdentifier + "_thumbnail_320x1000.png";
                        log.Info($"Retrying download of media thumbnail {mediaName} from url {thumbUrl}");
                        downloaded = DownloadFileFromUrl(tmpTargetPath.FullName, mediaName, thumbUrl);
                        if (!downloaded) 
                            log.Warn($"Could not find thumbnail file for media: {mediaName}");
                    }

                    var targetPath = new FileInfo(Path.Combine(filePath.Split(new[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + ".png"));
                    var target300Path = new FileInfo(Path.Combine(filePath.Split(new[] { "media\\" }, StringSplitOptions.None)[0], "thumbnails", "media", mediaIdentifier + "_300.png"));

                    // Both final thumbnails, identifier.png at 640x360 and identifier_300.png at
                    // 300x300, are made from the single temporary download, which is then deleted.
                    if (tmpTargetPath.Exists)
                    {
                        //Save thumbnail
                        ImageConversion.ConvertImage(tmpTargetPath, targetPath, ImageFormat.Png, 640, 360, 100, 0, FitModes.Crop);
                        //Save thumbnail_300 
                        ImageConversion.ConvertImage(tmpTargetPath, target300Path, ImageFormat.Png, 300, 300, 100, 0, FitModes.Crop);
                            
                        //Delete the temporary file
                        tmpTargetPath.Delete();
                    }
                    else
                    {
                        log.Warn($"Fail to find thumbnail at server 9, will not create thumbnail files");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// DownloadData buffers the whole body in memory before File.Create writes or overwrites
        /// the file. Any exception is logged and turned into false, so download failures never stop
        /// the export.
        /// </summary>
        private static bool DownloadFileFromUrl(string filePath, string mediaName, string url)
        {
            try
            {
                using (var theClient = new WebClient())
                {
                    var myDataBuffer = theClient.DownloadData(url);
                    using (var ms = new MemoryStream(myDataBuffer))
                    {
                        using (Stream fileStream = File.Create(filePath))
                        {
                            ms.CopyTo(fileStream);
                        }
                    }
                }
                log.Info($"Download completed for {mediaName}");
            }
            catch (Exception e)
            {
                log.Warn($"Failed to download {mediaName} from url {url} with error {e}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates or overwrites filePath, copies the stream into it and closes the stream, so this
        /// method takes ownership of mediaStream.
        /// </summary>
        private static void StreamFileToPath(string filePath, string mediaName, string mediaIdentifier, string mediaOwnerSiteIdentifier, Stream mediaStream)
        {
            if (mediaStream == null)
            {
                log.Warn($"Could not find file for media {mediaName}, identifier {mediaIdentifier} in site with identifier {mediaOwnerSiteIdentifier} when exporting media resource");
            }

            using (var fileStream = File.Create(filePath))
            {
                mediaStream.CopyTo(fileStream);
            }
            mediaStream.Close();
        }

        private static void ExportResource(ICoreMediaStorage coreMediaStorage, Resource model, string resourceName, List<Tuple<string, string>> jsonFiles, DirectoryInfo tempFolder, List<string> mediaFiles, bool sync, string serverMediaUrl, bool useScmfFormat)
        {

            // The model is serialized before the media is fetched, so the JSON reflects the model
            // as it was passed in.
            var json = JsonConvert.SerializeObject(model, Formatting.Indented);
            var jsonResourceName = pluralizationService.Pluralize(resourceName);
            var jsonFile = new FileInfo(Path.Combine(tempFolder.FullName, Guid.NewGuid() + ".json"));
            if(jsonFile.Exists)
                jsonFile.Delete();

            // writeJson is false here, so each media model produces exactly one JSON file, the one
            // written below.
            if (model is Media)
                ExportMediaResource(coreMediaStorage, mediaFiles, jsonFiles, tempFolder, model as Media, sync, serverMediaUrl, useScmfFormat, false);

            File.WriteAllText(jsonFile.FullName, json);
            log.Info($"Resource \"{model.Name}\" exported as json");

            jsonFiles.Add(new Tuple<string, string>(jsonFile.FullName, jsonResourceName));
        }
    }
}
