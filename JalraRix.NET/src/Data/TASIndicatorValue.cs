/*
 * Empty base type that lets indicators return results of differing shapes.
 */
namespace JalraRix.NET.Data
{
    public abstract class TASIndicatorValue
    {
    }
}
