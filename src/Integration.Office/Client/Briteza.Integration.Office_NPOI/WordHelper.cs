/*
 * Declares an empty Word helper class with no members or behaviour.
 */
namespace Briteza.Integration.Office_NPOI
{
    public class WordHelper
    {
    }
}
