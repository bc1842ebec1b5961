// Stand-in of the Android host: the Java.Lang.Exception, Java.IO, Java.Util and Java.Math types the app names.
using System;

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static string Separator => "/";

        internal readonly string Path;

        internal File(string path) { Path = path; }

        internal string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value) { this.value = value; }

        /// <summary>Parses the 8-4-4-4-12 hexadecimal form.</summary>
        public static UUID FromString(string name) => new UUID(Guid.ParseExact(name.Trim(), "D"));

        public override string ToString() => value.ToString("D");
    }
}

namespace Java.Math
{
    // Namespace imported by the app; no type of it is used.
    public sealed class BigDecimal : Java.Lang.Object
    {
        BigDecimal() { }
    }
}
