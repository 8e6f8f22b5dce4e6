// Stands in for the java.* classes the app names: java.net.URL, java.util.UUID, java.io.File,
// java.util.jar.Attributes (imported only).
using System;
using System.IO;

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        readonly string _spec;

        public URL(string spec)
        {
            _spec = spec;
        }

        /// <summary>Reads the whole resource (http(s) or file) into memory.</summary>
        public Stream OpenStream()
        {
            var uri = new Uri(_spec);
            if (uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            // Unlike java.net.URL.openStream, an http(s) body is buffered whole before returning.
            using (var http = new System.Net.Http.HttpClient())
                return new MemoryStream(http.GetByteArrayAsync(uri).GetAwaiter().GetResult());
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _value;

        UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
    }
}

namespace Java.Util.Jar
{
    public class Attributes : Java.Lang.Object
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string _path;

        public File(string path)
        {
            _path = path;
        }

        /// <summary>
        /// GetFullPath also folds . and .. segments, which Java's getAbsolutePath keeps.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(_path);
    }
}
