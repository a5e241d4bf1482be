
/*
 * Windows versions as enum values, numbered 0, 1 and 2 in declaration order.
 */
namespace SelveVia.FileMind.MetaLibs.Etc
{
    public enum OperatingSystems
    {
        Xp, Vista, Win7
    }
}
