namespace Valvavel.Utils.Zwf.SxmlDocument
{
    /// <summary>
    /// A slide of an sxml document, as IZWFLoader.LoadSlides lists them; nothing reads its members.
    /// </summary>
    public class ZWFSlide
    {
    }
}
