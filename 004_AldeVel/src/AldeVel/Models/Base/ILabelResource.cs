/*
 * Interface for models that carry a settable list of string labels.
 */
namespace AldeVel.Models.Base {
    public interface ILabelResource
    {
        System.Collections.Generic.List<string> PrivateLabels { get; set; }
    }
}
