namespace Zalvalor
{
    /// <summary>
    /// The PC software a logger was set up with.
    /// </summary>
    enum SoftwareUsed
    {
        DataloggerI,
        Dataflow_v1,
        Dataflow_v2
    }
}
