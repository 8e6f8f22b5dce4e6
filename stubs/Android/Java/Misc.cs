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
            using (var http = new System.Net.Http.HttpClient())
                return new MemoryStream(http.GetByteArrayAsync(uri).GetAwaiter().GetResult());
        }

        public override string ToString() => _spec;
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

        public static UUID RandomUUID() => new UUID(Guid.NewGuid());

        public override string ToString() => _value.ToString();

        public override bool Equals(object obj) => obj is UUID u && u._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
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
        public File(string path)
        {
            Path = path;
        }

        public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name))
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool IsDirectory => Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Directory.Exists(Path))
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString() => Path;
    }
}
