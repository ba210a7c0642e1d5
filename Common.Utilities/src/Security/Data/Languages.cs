/*
 * Unknown is -1, so English implicitly takes 0 and is the default value.
 */
namespace Common.Utilities.Security.Data
{
    public enum Languages
    {
        Unknown = -1,
        English,
        French,
        Spanish,
        Portugues

    }
}
