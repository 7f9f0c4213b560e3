namespace Valvavel.Utils.Zwf.SxmlDocument
{
    /// <summary>
    /// A feed of an sxml document, as IZWFLoader.LoadFeeds lists them; nothing reads its members.
    /// </summary>
    public class ZWFFeed
    {
    }
}
