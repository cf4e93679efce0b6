/*
 * Carries the collections list screen's state across navigation: the place being added, the chosen
 * collections, the visual state and a failure flag. All of these are serialized except the sign-in
 * flag. CopyTo moves this state onto another message and, when merging, folds a pending added
 * collection into the target's selection list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using static CydeNo.UIComponents.CollectionListControl;
using CydeNo.Services;

namespace CydeNo.Navigation
{
    /// <summary>
    /// Represents the Message sends when navigate to the CollectionsListControl.
    /// Carries the place object which we intent to add to the collection.
    /// </summary>
    [DataContract(Name = "CollectionsListNavigationMessage")]
    public class CollectionsListNavigationMessage : NavigationMessage
    {
        public CollectionsListNavigationMessage(SearchResult result = null) : base(NavigationMessageType.CollectionsList)
        {
            Result = result;
        }

        [DataMember(Name = "result")]
        public SearchResult Result { get; set; }

        [DataMember(Name = "visualState")]
        public VisualState VisualState { get; set; }

        [DataMember(Name = "addedCollection")]
        public Collection AddedCollection { get; set; }

        [DataMember(Name = "selectedCollections")]
        public IList<Collection> SelectedCollections { get; set; }

        /// <summary>
        /// Excluded from serialization, so this value lives only in memory and is carried over only
        /// through CopyTo.
        /// </summary>
        [IgnoreDataMember]
        public bool IsSignInRequired { get; set; }

        [DataMember(Name = "isFailed")]
        public bool IsFailed { get; set; }

        /// <summary>
        /// Overwrites the target's fields, copying the selection into a new list so later additions
        /// leave this message's list untouched. Example with merge on: this message has [A] and no
        /// added collection, and the target has added collection B, so the target ends with [A, B]
        /// and no added collection. If B were already listed, or merge were off, the target would
        /// take this message's AddedCollection instead.
        /// </summary>
        public void CopyTo(CollectionsListNavigationMessage target, bool merge = true)
        {
            if (target == null) { return; }

            target.IsSignInRequired = IsSignInRequired;
            target.Result = Result;
            target.SelectedCollections = SelectedCollections != null ? SelectedCollections.ToList() : null;
            target.VisualState = VisualState;
            var addedCollection = target.AddedCollection ?? AddedCollection;
            var targetCollections = target.SelectedCollections;
            if (merge && addedCollection != null && targetCollections != null
                && !targetCollections.Contains(addedCollection))
            {
                target.AddedCollection = null;
                target.SelectedCollections.Add(addedCollection);
            }
            else
            {
                target.AddedCollection = AddedCollection;
            }
        }
    }
}
