using System;
using System.Linq;
using System.Windows.Navigation;
using HERE.Account.Common;
using HERE.Common;
using Microsoft.Phone.Tasks;

namespace HERE.Account.Phone.Controls
{
    public class AccountNavigator : IAccountNavigator
    {       
        private readonly NavigationService _navigationService;

        public AccountNavigator(NavigationService navigationService) 
        {            
            _navigationService = navigationService;
        }

        public bool CanGoBack
        {
            get
            {
                return _navigationService.CanGoBack;
            }
        }

        public string CurrentSourcePageType
        {
            get { return _navigationService.CurrentSource.ToString(); }
        }

        public bool GoBack()
        {
            if (CanGoBack)
            {
                _navigationService.GoBack();
                return true;
            }

            return false;
        }
        
        public void GoBackToPage(string sourcePage)
        {
            // The match is a substring test on the URI, so a short name can match an unintended
            // page; the most recent matching entry wins.
            var foundEntry = _navigationService.BackStack.FirstOrDefault(e => e.Source.ToString().Contains(sourcePage));

            if (foundEntry != null)
            {
                // Entries above the target are removed one at a time so the following GoBack lands
                // exactly on it.
                while (_navigationService.BackStack.FirstOrDefault() != foundEntry)
                {
                    _navigationService.RemoveBackEntry();
                }
                _navigationService.GoBack();
            }
            else
            {
                // When the page is not in history, a new forward navigation is made instead.
                Navigate(sourcePage);
            }
        }

        public void Navigate(string sourcePage, object parameter)
        {
            var to = sourcePage.ToUri();

            // Leaving the account pages for a page already in history pops back to it instead of
            // stacking a duplicate.
            if (!IsHerePage(to))
            {
                var shouldClearEntries = _navigationService.BackStack.Any(page => !IsHerePage(page));
                if (shouldClearEntries)
                {
                    ClearAccountFromStack();
                    // If no back entry remains after clearing, this falls through to an ordinary
                    // forward navigation.
                    if (GoBack())
                    {
                        return;
                    }
                }
            }

            _navigationService.Navigate(new Uri(sourcePage, UriKind.RelativeOrAbsolute));
        }

        public void Navigate(string sourcePage)
        {
            Navigate(sourcePage, null);
        }

        public void ClearAccountFromStack()
        {
            // Only the contiguous account pages at the top of the stack are removed; the loop
            // stops at the first non-account entry or an empty stack.
            while (IsHerePage(_navigationService.BackStack.FirstOrDefault()))
            {
                _navigationService.RemoveBackEntry();
            }
        }

        public void ClearStack()
        {
            while (_navigationService.BackStack.Any())
            {
                _navigationService.RemoveBackEntry();
            }
        }   

        public void Navigate(Uri uri)
        {
            var webBrowserTask = new WebBrowserTask
            {
                Uri = uri
            };

            webBrowserTask.Show();
        }

        public event EventHandler<bool> CanGoBackChanged;

        /// <summary>
        /// Verify if the JournalEntry is within the scope of Account Phone pages.
        /// </summary>        
        /// <param name="page"> input JournalEntry </param>
        /// <returns> Returns a Boolean value. True indicates the page belongs to HERE account phone scope;
        /// False indicates the page lays outside HERE account scope. </returns>
        private static bool IsHerePage(JournalEntry page)
        {
            // A null entry counts as not an account page, which ends the clearing loop on an empty
            // back stack.
            return page != null && IsHerePage(page.Source);
        }

        /// <summary>
        /// Verify if the page is within the scope of Account Phone pages.
        /// </summary>        
        /// <param name="page"> input Uri </param>
        /// <returns> Returns a Boolean value. True indicates the page belongs to HERE account phone scope;
        /// False indicates the page lays outside HERE account scope. </returns>
        private static bool IsHerePage(Uri page)
        {
            // Scope is decided by the component path of the account pages' assembly within the URI
            // text.
            return page != null && page.ToString().Contains("/HERE.Account.Phone;component/Pages/");
        }
    }
}
