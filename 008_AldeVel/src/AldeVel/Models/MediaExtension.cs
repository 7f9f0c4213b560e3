/*
 * Pairs a display name with a file extension; one constructor sets both values, the other sets
 * neither.
 */
namespace AldeVel.Models
{
   public class MediaExtension : Base.Entity
    {
      public string Name { get; set; }

      public string Extension { get; set; }

      public MediaExtension() : base() { }

      public MediaExtension(string name, string extension) : base() {
         this.Name = name;
         this.Extension = extension;
      }
    }
}
