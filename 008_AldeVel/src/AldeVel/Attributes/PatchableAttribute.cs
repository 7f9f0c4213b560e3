/*
 * Declares an attribute whose only data is the public MappedName string, which stays null unless
 * set where the attribute is applied.
 */
namespace AldeVel.Attributes
{
    public class PatchableAttribute : System.Attribute
    {
        public string MappedName;
    }
}
