// Stand-in for the Java side of Xamarin.Android (Java.Lang, Java.IO, Java.Interop): boxed Java
// values and files over this machine's real files.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        private readonly object[] array;

        public Object()
        {
        }

        private Object(object[] array)
        {
            this.array = array;
        }

        public static implicit operator Object(bool value) => new Boolean(value);

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static implicit operator Object(object[] value) => value == null ? null : new Object(value);

        /// <summary>The elements of an array handed over as one Java object.</summary>
        public static explicit operator object[](Object value) => value?.array;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases nothing here; Xamarin.Android's Object frees its Java peer reference when
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>A boxed Java value whose ToString is the value, as Java prints it.</summary>
    public abstract class Boxed<T> : Object
    {
        protected Boxed(T value)
        {
            Value = value;
        }

        public T Value { get; }

        /// <summary>
        /// Whole doubles and floats print with no decimal part here ("1" for 1.0), while Java's
        /// toString gives "1.0".
        /// </summary>
        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class String : Boxed<string>
    {
        public String(string value) : base(value) { }
    }

    public sealed class Integer : Boxed<int>
    {
        public Integer(int value) : base(value) { }
    }

    public sealed class Long : Boxed<long>
    {
        public Long(long value) : base(value) { }
    }

    public sealed class Double : Boxed<double>
    {
        public Double(double value) : base(value) { }
    }

    public sealed class Float : Boxed<float>
    {
        public Float(float value) : base(value) { }
    }

    public sealed class Boolean : Boxed<bool>
    {
        public Boolean(bool value) : base(value) { }

        public override string ToString() => Value ? "true" : "false";
    }

    public class Throwable : Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public class RuntimeException : Throwable
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        public File(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Path.Combine drops the parent when child is rooted, so ("/a", "/b") gives "/b" here,
        /// whereas java.io.File gives "/a/b".
        /// </summary>
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child))
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool CreateNewFile()
        {
            if (Exists())
                return false;
            System.IO.File.Create(Path).Dispose();
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString() => Path;
    }

    public class FileOutputStream : FileStream
    {
        public FileOutputStream(File file) : base(file.Path, FileMode.Create)
        {
        }
    }
}

namespace Java.Interop
{
    /// <summary>Names the Java method under which a managed method is exported.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
