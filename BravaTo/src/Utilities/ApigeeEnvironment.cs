namespace BravaTo.Utilities
{
    /// <summary>
    /// The package API environment whose endpoint and keys are used.
    /// </summary>
    internal enum ApigeeEnvironment
    {
        PQA1,
        PQA2,
        QA,
        Test,
        Prod
    }
}
