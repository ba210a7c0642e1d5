/*
 * Names the four SQL statement kinds that ExecuteSql on IUpdaterDatabase takes.
 */
namespace CalraNix.Common.Helper
{
    public enum SqlCommandType
    {
        Delete,
        Insert,
        Select,
        Update
    }
}
