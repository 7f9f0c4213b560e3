/*
 * Reads an installer package's Property table and platform once, in the constructor, through a
 * read-only database that is closed before the constructor returns. Later lookups come from the
 * copied dictionary, and an absent name returns an empty string rather than null.
 */
using log4net;
using Microsoft.Deployment.WindowsInstaller.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Valvavel.PlayerContracts.Utils
{
    public class MSIUtils
    {
        private Dictionary<String, String> _properties;
        private bool _is64Bit;

        public MSIUtils(FileInfo msiFile)
        {
            _properties = new Dictionary<string, string>();

            using (QDatabase database = new QDatabase(msiFile.FullName, Microsoft.Deployment.WindowsInstaller.DatabaseOpenMode.ReadOnly))
            {
                foreach(var property in from p in database.Properties select p)
                {
                    _properties.Add(property.Property, property.Value);
                }
                // The summary Template has the form platform;languages, so x64;1033 gives true and
                // Intel;1033 gives false.
                _is64Bit = database.SummaryInfo.Template.StartsWith("x64");
            }
        }

        public bool Is64Bit
        {
            get
            {
                return _is64Bit;
            }
        }

        public String GetMsiProperty(String name)
        {
            // Names match exactly and are case-sensitive, so productversion doesn't find
            // ProductVersion.
            if(_properties.ContainsKey(name))
            {
                return _properties[name];
            }
            else
            {
                return "";
            }
        }

        public String GetMsiBuildVersion()
        {
            return GetMsiProperty("ProductVersion");
        }

        public String GetMsiBuildName()
        {
            return GetMsiProperty("ProductName");
        }

        public String GetMsiProductCode()
        {
            return GetMsiProperty("ProductCode");
        }

        public String GetMsiUpgradeCode()
        {
            return GetMsiProperty("UpgradeCode");
        }
    }
}
