/*
 * Adds nothing to Resource; its constructor is empty.
 */
namespace AldeVel.Models
{
    public class Tag : Base.Resource
    {
        public Tag()
        {
            
        }
    }
}
