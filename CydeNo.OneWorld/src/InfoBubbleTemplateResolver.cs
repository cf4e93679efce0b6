using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Resolves info bubble base from the flippable content.
    /// </summary>    
    public class InfoBubbleTemplateResolver : ContentControl
    {
        /// <summary>
        /// Reflection generated association from data -> InfoBubble template.
        /// </summary>
        private readonly Dictionary<Type, Type> bubbleHandlers;

        /// <summary>
        /// Background task that gathers the reflection generated associations.
        /// </summary>
        private readonly Task mappingTask;
        
        /// <summary>
        /// Registered behaviors for a given bubble
        /// </summary>
        private readonly Dictionary<Type, List<SecondaryActionBehavior>> activeBehaviors = new Dictionary<Type, List<SecondaryActionBehavior>>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InfoBubbleTemplateResolver" /> class.
        /// </summary>
        internal InfoBubbleTemplateResolver()
        {
            this.bubbleHandlers = new Dictionary<Type, Type>();
            // Handlers are mapped on a background thread. Lookups and registrations wait until
            // this finishes.
            this.mappingTask = Task.Run(() => this.AutoMapHandlers());
        }

        /// <summary>
        /// Sets data template for given flippable
        /// </summary>
        /// <param name="iflippable">Flippable data type</param>
        public void SetContentTemplate(Type iflippable)
        {
            if (!iflippable.GetInterfaces().Contains(typeof(IFlippable)))
            {
                return;
            }

            // First() throws when the type has no InfoBubbleType attribute, so only annotated
            // types may be passed.
            var iflippableCim = iflippable.GetCustomAttributes(typeof(InfoBubbleTypeAttribute), true).Cast<InfoBubbleTypeAttribute>().First();
            var iflippableCti = iflippableCim.InfoBubbleType;
            if (iflippableCti == null)
            {
                return;
            }

            // An explicit registration overwrites an existing mapping; the automatic scan only
            // adds missing entries.
            this.WaitForMapping();
            this.bubbleHandlers[iflippable] = iflippableCti;
        }

        /// <summary>
        /// Overrides an info bubble's content template
        /// </summary>
        /// <param name="infoBubbleDataType">Data type</param>
        /// <param name="bubbleTemplateType">Type of the bubble template</param>
        public void OverrideContentTemplate(Type infoBubbleDataType, Type bubbleTemplateType)
        {
            // Only data types that are already mapped can be overridden; other types are ignored.
            this.WaitForMapping();
            if (this.bubbleHandlers.ContainsKey(infoBubbleDataType))
            {
                this.bubbleHandlers[infoBubbleDataType] = bubbleTemplateType;
            }
        }

        /// <summary>
        /// Registers a behavior on an maps object's secondary UI bubble  
        /// </summary>
        /// <param name="targetInfoBubble">The type of IFlippable that is represented by the bubble this behavior will be attached to</param>
        /// <param name="behavior">The SecondaryActionBehavior to attach</param>
        public void RegisterBehavior(Type targetInfoBubble, SecondaryActionBehavior behavior)
        {
            if (!this.activeBehaviors.ContainsKey(targetInfoBubble))
            {
                this.activeBehaviors.Add(targetInfoBubble, new List<SecondaryActionBehavior>());
            }

            // The same behavior instance is added once per target type.
            if (!this.activeBehaviors[targetInfoBubble].Contains(behavior))
            {
                this.activeBehaviors[targetInfoBubble].Add(behavior);
            }
        }

        /// <summary>
        /// Unregisters a behavior on an maps object's secondary UI bubble  
        /// </summary>
        /// <param name="targetInfoBubble">The type of IFlippable that is represented by the bubble this behavior will be attached to</param>
        /// <param name="behavior">The SecondaryActionBehavior to attach</param>
        /// <remarks>The targeted SecondaryActionBehavior object will be detached from bubbles.
        /// It will not be reattached even if the same object is later re-registered.
        /// This behaviour might change in a future release.</remarks>
        public void UnregisterBehavior(Type targetInfoBubble, SecondaryActionBehavior behavior)
        {
            if (this.activeBehaviors.ContainsKey(targetInfoBubble) && this.activeBehaviors[targetInfoBubble].Contains(behavior))
            {
                this.activeBehaviors[targetInfoBubble].Remove(behavior);
            }
        }

        /// <summary>
        /// Gets the currently registered behaviors
        /// </summary>
        /// <param name="targetInfoBubble">The type of IFlippable that is represented by the bubble this behavior will be attached to</param>
        /// <returns>A list of SecondaryActionBehavior objecs registred for the targeted bubble</returns>
        public List<SecondaryActionBehavior> GetBehaviors(Type targetInfoBubble)
        {
            if (this.activeBehaviors.ContainsKey(targetInfoBubble))
            {
                // The stored list itself is returned, so changes made by callers affect later
                // lookups.
                return this.activeBehaviors[targetInfoBubble];
            }
            else
            {
                return new List<SecondaryActionBehavior>();
            }
        }

        /// <summary>
        /// Resolves info bubble base from the flippable content.
        /// </summary>
        /// <param name="content">Flippable content.</param>
        /// <returns>Info bubble base.</returns>
        internal InfoBubbleBase GetBubbleBase(IFlippable content)
        {
            // The data type's base classes are searched, so a subclass without its own mapping
            // uses its nearest mapped ancestor's bubble.
            this.WaitForMapping();
            var presumedHandler = content == null ? typeof(object) : this.GetDerivedBubbleHandler(content.GetType());

            if (content != null && this.bubbleHandlers.ContainsKey(presumedHandler))
            {
                // A mapped type that is not an InfoBubbleBase yields null.
                var bubble = Activator.CreateInstance(this.bubbleHandlers[presumedHandler]) as InfoBubbleBase;
                if (bubble != null)
                {
                    bubble.DataContext = content;
                }

                return bubble;
            }

            return null;
        }

        /// <summary>
        /// Gathers associations from data -> InfoBubble template through reflection at runtime
        /// </summary>
        protected void AutoMapHandlers()
        {
            // Only types in this assembly are scanned; bubbles for other types must be registered
            // through SetContentTemplate.
            var types = Assembly.GetExecutingAssembly().GetTypes().Where(x => x.GetInterfaces().Contains(typeof(IFlippable))).Where(x => x.GetCustomAttributes(typeof(InfoBubbleTypeAttribute), true).Any()); 
            Type ctt;
            
            foreach (var t in types)
            {
                var cim = t.GetCustomAttributes(typeof(InfoBubbleTypeAttribute), true).Cast<InfoBubbleTypeAttribute>().First();
                ctt = cim.InfoBubbleType;
                if (ctt == null)
                {
                    continue;
                }

                // Entries that already exist are kept.
                if (!this.bubbleHandlers.ContainsKey(t))
                {
                    this.bubbleHandlers.Add(t, ctt);
                }
            }
        }

        /// <summary>
        /// Blocks until the background mapping has completed.
        /// </summary>
        private void WaitForMapping()
        {
            ((IAsyncResult)this.mappingTask).AsyncWaitHandle.WaitOne();
        }

        /// <summary>
        /// Gets derived bubble handler.
        /// </summary>
        /// <param name="type">Type object.</param>
        /// <returns>Drived type.</returns>
        private Type GetDerivedBubbleHandler(Type type)
        {
            if (type == null || type == typeof(object))
            {
                return typeof(object);
            }

            // The search stops at object, which is never mapped, so an unmapped hierarchy gives
            // object and no bubble.
            return this.bubbleHandlers.ContainsKey(type) ? type : this.GetDerivedBubbleHandler(type.BaseType);
        }
    }
}
