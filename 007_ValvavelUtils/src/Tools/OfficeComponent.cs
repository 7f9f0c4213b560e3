#region Using directives


#endregion

namespace Valvavel.Utils.Tools
{
    /// <summary>
    /// Specifies the Office application.
    /// </summary>
    public enum OfficeComponent {Word, Excel, PowerPoint, Outlook}
}
