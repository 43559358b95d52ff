using Unity;

namespace Toolbox.Utils
{
    /// <summary>
    /// Holds the one Unity container of the process; types registered on it are resolved by the
    /// application start-up and the views.
    /// </summary>
    public static class UnityResolver
    {
        private static readonly IUnityContainer _container = new UnityContainer();

        public static IUnityContainer UnityContainer
        {
            get { return _container; }
        }
    }
}
