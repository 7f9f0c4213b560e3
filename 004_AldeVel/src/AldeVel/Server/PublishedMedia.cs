/*
 * Ties a Media item to a local file or directory, its URL and a conversion entry. The constructor
 * leaves WebEntry null and ResultingMediaType at enum value 0, so both must be set afterwards if
 * they are used.
 */
using System.IO;
using LorvoDex.Server;
using AldeVel.Models;

namespace AldeVel.Server {
    public class PublishedMedia {
        public FileSystemInfo LocalFile { get; set; }
        public string Url { get; set; }
        public Media Media { get; set; }
        public IWebEntry WebEntry { get; set; }
        public MediaTypes ResultingMediaType { get; set; }
        public IConversionEntry ConversionEntry { get; set; }

        public PublishedMedia(FileSystemInfo filePath, string url, Media media, IConversionEntry conversionEntry) {
            LocalFile = filePath;
            Media = media;
            Url = url;
            ConversionEntry = conversionEntry;
        }
    }
}
