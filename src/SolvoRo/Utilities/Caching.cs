using System;

namespace SolvoRo.Utilities
{
    /// <summary>
    /// Interface for cache notification receivers.
    /// </summary>
    public interface ICacheNotificationReceiver
    {
        /// <summary>
        /// This method is called when the cache value has been freed.
        /// </summary>
        void OnFreed();

        /// <summary>
        /// This method is called when the cache value has been claimed.
        /// </summary>
        void OnClaimed();
    }

    /// <summary>
    /// A cache instance wrapping a value.
    /// </summary>
    public interface ICache<T> : IDisposable
        where T : class, new()
    {
        /// <summary>
        /// The value wrapped by the cache.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Whether the cache instance has been released or not.
        /// </summary>
        bool IsFree { get; }

        /// <summary>
        /// Releases the cache.
        /// </summary>
        void Release();
    }
}
