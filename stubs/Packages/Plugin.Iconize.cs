// Stand-in for the Plugin.Iconize package: icon modules are accepted and ignored; nothing draws icons here.
namespace Plugin.Iconize
{
    public static class Iconize
    {
        public static void With(object module)
        {
        }
    }
}
