/*
 * Output layout choice, where None is 0 and Indented is 1 by implicit numbering.
 */
namespace Newtonsoft.Json
{
    public enum Formatting
    {
        None,
        Indented
    }
}
