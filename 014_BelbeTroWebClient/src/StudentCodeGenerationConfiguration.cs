namespace BelbeTro.Web.Client
{
    /// <summary>
    /// Stores the student-code generation settings.
    /// </summary>
    public sealed record StudentCodeGenerationConfiguration(
        string ScopeMode,
        string Format,
        string Prefix,
        int SequencePadding,
        long StartingNumber,
        long SlotSize = 100)
    {
        /// <summary>
        /// Gets the default configuration.
        /// </summary>
        public static StudentCodeGenerationConfiguration Default { get; }
            = new("Global", "{PREFIX}-{YEAR}-{SEQ}", "STU", 5, 1, 100);
    }
}
