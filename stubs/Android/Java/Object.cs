// Stand-in for Java.Lang.Object and the JNI plumbing of Mono.Android: plain .NET objects here.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public IntPtr Handle => IntPtr.Zero;

        public virtual void Dispose()
        {
        }
    }
}
