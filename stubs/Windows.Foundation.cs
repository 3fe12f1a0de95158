/*
 * Stand-in for the Windows Runtime's Windows.Foundation, its metadata attributes and collections,
 * and the .NET interop that turns tasks into Windows Runtime async operations and back. The
 * Windows Runtime does not run here; these types hand the work to .NET tasks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult> { }

    public interface IAsyncAction { }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>, IAsyncAction
    {
        internal readonly Task<TResult> task;

        internal TaskAsyncOperation(Task<TResult> task)
        {
            this.task = task;
        }

        // Runs a storage operation at once, so that it has completed when the caller awaits it; a
        // failure reaches the caller when it awaits, as on Windows.
        internal static TaskAsyncOperation<TResult> completed(Func<TResult> operation)
        {
            try
            {
                return new TaskAsyncOperation<TResult>(Task.FromResult(operation()));
            }
            catch (Exception e)
            {
                return new TaskAsyncOperation<TResult>(Task.FromException<TResult>(e));
            }
        }
    }
}

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }
}

namespace Windows.Foundation.Metadata
{
    public enum ThreadingModel { Both = 3 }

    public enum MarshalingType { Agile = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StaticAttribute : Attribute
    {
        public StaticAttribute(Type type, uint version) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ThreadingAttribute : Attribute
    {
        public ThreadingAttribute(ThreadingModel model) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MarshalingBehaviorAttribute : Attribute
    {
        public MarshalingBehaviorAttribute(MarshalingType behavior) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(uint version) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class VersionAttribute : Attribute
    {
        public VersionAttribute(uint version) { }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class AsyncInfo
    {
        public static IAsyncOperation<TResult> Run<TResult>(Func<CancellationToken, Task<TResult>> taskProvider)
        {
            return new TaskAsyncOperation<TResult>(taskProvider(CancellationToken.None));
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((TaskAsyncOperation<TResult>)source).task;
        }

        public static Task AsTask(this IAsyncAction source)
        {
            return ((TaskAsyncOperation<bool>)source).task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
