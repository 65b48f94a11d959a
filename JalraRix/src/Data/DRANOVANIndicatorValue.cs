/*
 * Empty abstract base shared by indicator outputs such as the box.
 */
namespace JalraRix.Data
{
    public abstract class DRANOVANIndicatorValue
    {

    }
}
