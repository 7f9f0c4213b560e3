/*
 * Server role kinds numbered zero to four; Output is the default.
 */
namespace AldeVel.Models {
    public enum ServerRoleType {
        Output = 0,
        Input = 1,
        Core = 2,
        Converter = 3,
        Publisher = 4
    }
}
