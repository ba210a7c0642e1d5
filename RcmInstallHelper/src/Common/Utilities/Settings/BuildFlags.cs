/*
 * Alpha has the value zero and GeneralRelease has one, taken from declaration order.
 */
namespace Common.Utilities.Settings
{
   internal enum BuildFlags
    {
        Alpha,
        GeneralRelease
    }
}
