/*
 * Declares an empty attribute type that carries no data; only its presence on a member counts.
 */
namespace AldeVel.Attributes
{
    public class UpdatableAttribute : System.Attribute
    {
    }
}
