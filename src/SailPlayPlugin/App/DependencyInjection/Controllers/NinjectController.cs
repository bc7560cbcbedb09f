/*
 * Owns one Ninject kernel built from a module and lets callers rebuild it. Each rebuild disposes
 * the previous kernel before creating the next. The module given to the constructor is kept and
 * disposed together with the current kernel.
 */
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
            Kernel?.Dispose();
            Kernel = new StandardKernel(Module);
        }

        /// <summary>
        /// The module passed here is not stored, so a later ResetModule rebuilds from the
        /// constructor's module instead.
        /// </summary>
        public void SetModule(NinjectModule ninjectModule)
        {
            Kernel?.Dispose();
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
                Kernel?.Dispose();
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
