/*
 * Reads settings.xml from the current directory, not the program folder, and finds the first
 * element anywhere named WMIClassName. It returns the inner text of that element's child nodes in
 * document order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using log4net;

namespace renravik.Wmi
{
    class XMLConfig
    {
        public static List<string> GetSettings(String WMIClassName)
        {
            string Settings = Directory.GetCurrentDirectory() + "\\settings.xml";
            List<string> __tmpArr = new List<string>();
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load (Settings);
            XmlNode xEl = xDoc.SelectSingleNode("//" + WMIClassName);

            for (int i = 0; i < xEl.ChildNodes.Count; i++)
            {
                __tmpArr.Add(xEl.ChildNodes[i].InnerText);
            }

            return __tmpArr;
        }
    }
}
