// Stand-in for WCF RIA Services (System.ServiceModel.DomainServices.Server / .Hosting / .EntityFramework),
// which is not served: only the members ConfigDomain (013) uses.
using System;
using System.Data.Objects;

namespace System.ServiceModel.DomainServices.Server
{
    public abstract class DomainService : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace System.ServiceModel.DomainServices.Hosting
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EnableClientAccessAttribute : Attribute
    {
    }
}

namespace System.ServiceModel.DomainServices.EntityFramework
{
    public abstract class LinqToEntitiesDomainService<TContext> : System.ServiceModel.DomainServices.Server.DomainService
        where TContext : ObjectContext
    {
        private TContext _objectContext;

        protected TContext ObjectContext
        {
            get { return _objectContext ?? (_objectContext = CreateObjectContext()); }
        }

        protected virtual TContext CreateObjectContext()
        {
            return (TContext)Activator.CreateInstance(typeof(TContext));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _objectContext != null)
            {
                _objectContext.Dispose();
                _objectContext = null;
            }
            base.Dispose(disposing);
        }
    }
}
