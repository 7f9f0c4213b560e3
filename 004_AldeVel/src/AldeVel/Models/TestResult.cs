/*
 * A result holding a success flag and an error message.
 */
using Newtonsoft.Json;
namespace AldeVel.Models
{
    public class TestResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

        public TestResult()
        {

        }

        /// <summary>
        /// Always marks the result as failed; the parameterless constructor also leaves Success
        /// false by default.
        /// </summary>
        public TestResult(string errorMessage)
        {
            Success = false;
            ErrorMessage = errorMessage;
        }
    }
}
