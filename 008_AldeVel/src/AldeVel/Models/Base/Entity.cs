/*
 * Abstract root model whose only member is an integer Id marked as the data-annotations key.
 */
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Base
{
    public abstract class Entity
    {
        [Key]
        public int Id { get; set; }
    }
}
