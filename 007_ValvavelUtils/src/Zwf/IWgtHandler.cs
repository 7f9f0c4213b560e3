#region Using directives

using System.IO;

#endregion

namespace Valvavel.Utils.Zwf
{
    /// <summary>
    /// Represent all the methods that may called from within a widget context.
    /// </summary>
    public interface IWgtHandler : IZwfHandler
    {
        /// <summary>
        /// Adds to the members inherited from IZwfHandler the calls made from a widget context.
        /// </summary>
        void AddDefaultValue(string key, string value);
        void BuildEditingFile();
        void AddSmartValue(string key, string value);
        void BuildPlayFile();
        DirectoryInfo GetFolder();
        void SaveFeeds(string[] feedsData);
    }
}
