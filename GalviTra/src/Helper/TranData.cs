namespace GalviTra.Helper
{
    /// <summary>
    /// US TranData specific settings
    /// </summary>
    public class TranData
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public TranData()
        {
        }
    }
}
