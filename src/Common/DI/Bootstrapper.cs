using LAYER.Accessors;
using LAYER.Contracts;
using LAYER.Engines;
using LAYER.Managers;
using Unity;

namespace LAYER.Common.DI
{
    public static class Bootstrapper
    {
        /// <summary>
        /// Registers every contract with its class. A null container is created first, so the
        /// add-in calls this once at startup with no container.
        /// </summary>
        public static IUnityContainer Bootrap(IUnityContainer container)
        {
            container = container ?? new UnityContainer();

            container.RegisterType<IProjectManager, ProjectManager>();
            container.RegisterType<IUserManager, UserManager>();
            container.RegisterType<IUserSettings, UserSettings>();
            container.RegisterType<IUserAccessor, UserAccessor>();
            container.RegisterType<IModelAccessor, ModelAccessor>();
            container.RegisterType<ISyncEngine, SyncEngine>();
            container.RegisterType<IRevitEngine, RevitEngine>();
            container.RegisterType<IFirestorePaths, FirestorePaths>();

            return container;
        }
    }
}
