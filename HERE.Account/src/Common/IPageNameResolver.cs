/*
 * Maps account pages to page names, holds the entry page name, and saves or restores its state
 * through a shared dictionary.
 */
using System.Collections.Generic;

namespace HERE.Account.Common
{
    public interface IPageNameResolver
    {
        string ApplicationEntryPage { get; set; }
        string GetAccountPageName(AccountPages accountPage);

        void Suspend(IDictionary<string, object> state);
        void Resume(IDictionary<string, object> state);
    }
}
