// Stand-in for the Facebook SDK's bundled MiniJSON (Facebook.MiniJSON): SocialManager imports the namespace and calls none of it.
namespace Facebook.MiniJSON
{
    public static class Json { }
}
