// Stands in for java.lang.Object's managed peer in Mono.Android: the base of every Android type here.
namespace Java.Lang
{
    using System;

    public partial class Object : IDisposable
    {
        public Object()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
