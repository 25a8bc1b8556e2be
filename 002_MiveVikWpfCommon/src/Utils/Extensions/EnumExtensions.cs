/*
 * Declares the EnumExtensions class, which has no members.
 */
namespace MiveVik.WpfCommon.Utils.Extensions
{
    public class EnumExtensions
    {

    }
}
