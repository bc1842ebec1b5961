// Stand-in of the Android host: Java.Lang.Object, the disposable base of the bound types.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }
}
