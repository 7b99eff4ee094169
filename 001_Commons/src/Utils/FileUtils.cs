/*
 * Declares the public class FileUtils, which has no members.
 */
namespace Commons.Utils
{
    public class FileUtils
    {
    }
}
