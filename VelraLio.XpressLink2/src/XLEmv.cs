namespace VelraLio.XpressLink2
{
    /// <summary>
    /// Hands the request to XL2Implementation, which runs it on its own STA thread under the
    /// single-instance mutex, and passes its RESPONSE document back.
    /// </summary>
    public class XLEmv : IXLEmv
    {
        public void Execute(string request, out string response)
        {
            response = new XL2Implementation().ProcessRequest(request);
        }
    }
}
