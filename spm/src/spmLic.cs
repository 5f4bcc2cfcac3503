/*
 * Carries one settable string value, education_key, and has no behavior.
 */
namespace obdera.spm
{
    public class spmLic
    {
        /// <summary>
        /// Starts as empty rather than null, though a caller can still assign null.
        /// </summary>
        public string education_key { get; set; } = string.Empty;
    }
}
