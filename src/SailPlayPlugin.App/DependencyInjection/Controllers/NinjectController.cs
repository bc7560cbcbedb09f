using Ninject;
using Ninject.Modules;
using System;

namespace SailPlayPlugin.App.DependencyInjection.Controllers
{
    public class NinjectController : IDisposable
    {
        private readonly NinjectModule Module;

        public IKernel Kernel { get; private set; }

        public NinjectController(NinjectModule modul)
        {
            Module = modul;
            ResetModule();
        }

        public void ResetModule()
        {
            Kernel = new StandardKernel(Module);
        }

        public void SetModule(NinjectModule ninjectModule)
        {
            Kernel = new StandardKernel(ninjectModule);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Module?.Dispose();
            }
        }

        ~NinjectController()
        {
            Dispose(false);
        }
        #endregion
    }
}
