/*
 * Root of the model types: a single integer Id, 0 until assigned.
 */
using System.ServiceModel;

namespace AldeVel.Models.Base
{
    public abstract class Entity
    {
        public int Id { get; set; }
    }
}
