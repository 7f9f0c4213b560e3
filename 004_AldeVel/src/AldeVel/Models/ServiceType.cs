/*
 * Service kinds numbered zero to four; Server is the default.
 */
namespace AldeVel.Models {
    public enum ServiceType {
        Server = 0,
        MediaServer = 1,
        Sync = 2,
        Converter = 3,
        ConferenceImporter = 4
    }
}
