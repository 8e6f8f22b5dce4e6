// Stands in for java.lang.Object as Xamarin.Android binds it: the app-facing half (the Java-interop
// half is in the runtime files).
namespace Java.Lang
{
    public partial class Object : System.IDisposable
    {
        public Object()
        {
        }

        public override string ToString() => GetType().FullName + "@" + GetHashCode().ToString("x");

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
