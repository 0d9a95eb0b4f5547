// Stand-in for Unity's Resources: the app's art is not here, so a load gives a blank placeholder
// named by its path.
namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new() => new T { name = path };
    }
}
