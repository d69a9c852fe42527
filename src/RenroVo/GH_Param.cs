/*
 * Internal class holding nothing but an empty parameterless constructor.
 */
namespace RenroVo
{
    internal class GH_Param
    {
        public GH_Param()
        {
        }
    }
}
