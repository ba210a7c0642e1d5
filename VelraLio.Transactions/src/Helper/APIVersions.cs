namespace VelraLio.Transactions.Helper
{
    /// <summary>
    /// The XpressLink2 API version a request was made under (the APIVERSION parameter "1" or
    /// "2"). The numbers match the parameter, so "2" parses to Version_2; API_n_0 and Version_n
    /// are the same version under the names different callers use. NONE is the unset default.
    /// </summary>
    internal enum APIVersions
    {
        NONE = 0,
        API_1_0 = 1,
        Version_1 = 1,
        API_2_0 = 2,
        Version_2 = 2,
    }
}
