namespace Valvavel.WinPlayer.Contract
{
    /// <summary>
    /// A result wrapper class which specifies whether the result succeeded and, if so, returns some object(can be null in special cases!).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Result<T>
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public T Value { get; set; }
    }
}
