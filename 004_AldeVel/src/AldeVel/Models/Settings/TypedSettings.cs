/*
 * Abstract base giving typed properties a shared BaseSettings store. SetAllDefault and SaveToFile
 * both need Settings to be assigned first, or they throw NullReferenceException.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using System.Web;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Settings
{
    public abstract class TypedSettings
    {
        public BaseSettings Settings { get; set; }

        public virtual void SetAllDefault()
        {
            this.Settings.SetAllDefault(this);
        }

        public virtual void SaveToFile(FileInfo _configFile)
        {
            this.Settings.ToFile(_configFile);
        }

    }

}
