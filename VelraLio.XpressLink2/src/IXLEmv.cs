namespace VelraLio.XpressLink2
{
    /// <summary>
    /// The XpressLink2 entry point: one request string in, one RESPONSE document out.
    /// </summary>
    public interface IXLEmv
    {
        void Execute(string request, out string response);
    }
}
