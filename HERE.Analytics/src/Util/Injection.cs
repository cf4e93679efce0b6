/*
 * A static registry mapping each type to a factory. Register stores or replaces the factory for a
 * type, and Resolve invokes it on every call. RegisterSingletonInstance stores an object and
 * registers a factory that returns it.
 */
using System;
using System.Collections.Generic;

namespace HERE.Analytics.Util
{
    internal static class Injection
    {
        public static bool IsTesting = false;

        private static readonly Dictionary<Type, Func<object>> InstanceConstructors = new Dictionary<Type, Func<object>>();

        public static void Register<T>(Func<object> constructInstanceAction)
        {
            lock (InstanceConstructors)
            {
                if (InstanceConstructors.ContainsKey(typeof(T)))
                {
                    InstanceConstructors[typeof(T)] = constructInstanceAction;
                }
                else
                {
                    InstanceConstructors.Add(typeof(T), constructInstanceAction);
                }
            }
        }

        public static T Resolve<T>()
        {
            // Throws KeyNotFoundException if T was never registered. It returns whatever the
            // factory makes, a new object per call unless a singleton was registered.
            return (T)InstanceConstructors[typeof(T)].Invoke();
        }

        private static readonly Dictionary<Type, object> SingletonScopedObjects = new Dictionary<Type, object>();

        public static void RegisterSingletonInstance<T>(T objectInstance)
        {
            //override the factory method with a method to return the singleton instance
            lock(SingletonScopedObjects)
            {
                if(SingletonScopedObjects.ContainsKey(typeof(T)))
                {
                    SingletonScopedObjects[typeof(T)] = objectInstance;
                }
                else
                {
                    SingletonScopedObjects.Add(typeof(T), objectInstance);    
                }
            }

            // The delegate reads the dictionary at call time, so registering another instance
            // later changes what later Resolve calls return.
            Register<T>(delegate
            {
                return SingletonScopedObjects[typeof(T)];
            });
        }
    }
}
