/*
 * Test outcome as a success flag and an error message; Success is false unless it is set.
 */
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
        /// Always marks the result as failed and keeps the given message.
        /// </summary>
        public TestResult(string errorMessage)
        {
            this.Success = false;
            this.ErrorMessage = errorMessage;
        }
    }
}
