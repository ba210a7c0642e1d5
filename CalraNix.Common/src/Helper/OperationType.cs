/*
 * Lists the file and process operation kinds, from copying to terminating.
 */
namespace CalraNix.Common.Helper
{
    public enum OperationType {
        Copy,
        Delete,
        Execute,
        Include,
        Move,
        RegisterCom,
        Terminate
        }
}
