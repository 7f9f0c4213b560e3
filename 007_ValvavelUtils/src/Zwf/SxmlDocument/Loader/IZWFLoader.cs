/*
 * Declares an assembly-internal contract that reads a fixed duration, slides, feeds and a
 * user-editable-time flag from an already parsed XmlDocument.
 */
#region Using directives

using System.Collections.Generic;
using System.Xml;

#endregion

namespace Valvavel.Utils.Zwf.SxmlDocument.Loader
{
    internal interface IZWFLoader
    {
        int                 GetFixedDuration(XmlDocument valvavelXmlDoc);
        List<ZWFSlide>      LoadSlides(XmlDocument valvavelXmlDoc);
        List<ZWFFeed>       LoadFeeds(XmlDocument valvavelXmlDoc);
        bool                getUserEditableTime(XmlDocument valvavelXmlDoc);
    }
}
