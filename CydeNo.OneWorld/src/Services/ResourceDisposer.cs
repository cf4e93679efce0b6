using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CydeNo.OneWorld.Services
{
    /// <summary>
    /// Keeps track of resources shared by map instances and disposes them when no longer needed.
    /// </summary>
    internal class ResourceDisposer : IDisposable
    {
        /// <summary>
        /// Lookups take the first instance of a type, so a new instance of T is created only when
        /// neither list holds one.
        /// </summary>
        private static readonly List<IDisposable> GlobalUnboundResources = new List<IDisposable>();
        private static readonly List<IDisposable> GlobalResources = new List<IDisposable>();
        private static readonly object GlobalResourcesSync = new object();

        /// <summary>
        /// The weak table keeps each disposer alive as long as its map, without keeping the map
        /// alive.
        /// </summary>
        private static readonly ConditionalWeakTable<IMap, ResourceDisposer> GlobalResourcesList =
            new ConditionalWeakTable<IMap, ResourceDisposer>();

        /// <summary>
        /// Global multi-map instances counter.
        /// </summary>
        private static int activeMapInstances;

        private readonly List<IDisposable> localResources = new List<IDisposable>();

        private int disposed;

        /// <summary>
        /// Every disposer counts as one active map, and Dispose takes that count away.
        /// </summary>
        internal ResourceDisposer(IMap map)
        {
            // Global counter handles multiple ResourceDisposers.
            Interlocked.Increment(ref activeMapInstances);

            // associate this ResourceDisposer instance with the corresponding Map instance.
            GlobalResourcesList.Add(map, this);
        }

        /// <summary>
        /// When the component is garbage-collected.
        /// </summary>
        ~ResourceDisposer()
        {
            // Finalization runs the same cleanup when Dispose was not called. SuppressFinalize in
            // Dispose stops it from running a second time.
            this.Dispose();
        }

        /// <summary>
        /// Clean up all resources for a given map instance.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref this.disposed, 1) != 0)
            {
                return;
            }

            // Global counter handles multiple ResourceDisposer.
            Interlocked.Decrement(ref activeMapInstances);

            this.CleanupResources();
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Derives a new unbound resource from an existing resource pool.
        /// </summary>
        /// <typeparam name="T">Resource type.</typeparam>
        /// <param name="initializer">Constructor.</param>
        /// <returns>Disposable instance of the resource.</returns>
        internal static T AddGlobalUnboundResource<T>(System.Func<T> initializer) where T : class, IDisposable
        {
            if (initializer == null)
            {
                throw new System.ArgumentNullException("initializer");
            }

            T result;
            lock (GlobalResourcesSync)
            {
                // Lookup order is an existing unbound instance first, then a recyclable one moved
                // over, then a new one.
                result = GlobalUnboundResources.OfType<T>().FirstOrDefault();

                if (result == null)
                {
                    result = GlobalResources.OfType<T>().FirstOrDefault();

                    if (result != null)
                    {
                        GlobalResources.Remove(result); // swap to the list of unbound elements.
                    }
                    else
                    {
                        result = initializer(); // new instance of resource.
                    }

                    GlobalUnboundResources.Add(result); // add to the list of available unbound resources.
                }
            }

            return result;
        }

        /// <summary>
        /// Removes a given resource from the unbound resource list and move to available list.
        /// </summary>
        /// <typeparam name="T">Resource type.</typeparam>
        /// <returns>True, if the resource was unbound and thus removed from pool.</returns>
        internal static bool RemoveUnboundResource<T>() where T : class, IDisposable
        {
            lock (GlobalResourcesSync)
            {
                var result = GlobalUnboundResources.OfType<T>().FirstOrDefault();

                if (result != null)
                {
                    GlobalUnboundResources.Remove(result);

                    // While maps are still alive the resource goes back to the recyclable list.
                    // With none left it is disposed at once.
                    if (Volatile.Read(ref activeMapInstances) != 0)
                    {
                        GlobalResources.Add(result); // swap to the list of recyclable elements.
                    }
                    else
                    {
                        result.Dispose();
                    }

                    return true; // done
                }
            }

            return false; // not found
        }

        /// <summary>
        /// Derives a new releasable app-scoped resource from an existing resource pool.
        /// </summary>
        /// <typeparam name="T">Resource type.</typeparam>
        /// <param name="initializer">Constructor.</param>
        /// <returns>Disposable instance of the resource.</returns>
        internal T AddGlobalResource<T>(System.Func<T> initializer) where T : class, IDisposable
        {
            if (initializer == null)
            {
                throw new System.ArgumentNullException("initializer");
            }

            T result;
            lock (GlobalResourcesSync)
            {
                // An unbound instance is returned but not moved, so it stays in the unbound list.
                result = GlobalResources.OfType<T>().FirstOrDefault();

                if (result == null)
                {
                    result = GlobalUnboundResources.OfType<T>().FirstOrDefault();

                    if (result == null)
                    {
                        result = initializer(); // new instance of resource.
                        GlobalResources.Add(result); // add to the list of available recyclable resources.
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Add a given resource to a local resource list.
        /// </summary>
        /// <param name="resource">Map instance resource.</param>
        internal void AddLocalResource(IDisposable resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            // Duplicates are ignored, so each local resource is disposed once during cleanup.
            if (!this.localResources.Contains(resource))
            {
                this.localResources.Add(resource);
            }
        }

        /// <summary>
        /// Dispose every global and local resource of the map object.
        /// </summary>
        private void CleanupResources()
        {
            // Local resources are disposed every time, before the global count is consulted.
            this.localResources.ForEach(x =>
                {
                    x.Dispose();
                });
            
            // The unlocked read skips the lock in the common case. The repeated read under the
            // lock catches a map created in between. Unbound resources are never disposed here.
            if (Volatile.Read(ref activeMapInstances) != 0)
            {
                return; // nothing to cleanup.
            }
            
            lock (GlobalResourcesSync)
            {
                if (Volatile.Read(ref activeMapInstances) != 0)
                {
                    return; // nothing to cleanup.
                }
                
                GlobalResources.ForEach(x =>
                {
                    x.Dispose();
                });
                // Cleared so that a later map creates fresh instances instead of receiving
                // disposed ones.
                GlobalResources.Clear();
            }
        }
    }
}
