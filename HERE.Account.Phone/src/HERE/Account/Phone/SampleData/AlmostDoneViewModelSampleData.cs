/*
 * Returns fixed state for an almost-done screen: not loading, interface shown, and no user
 * details, so name, email and photo all read null.
 */
using System;
using System.Windows.Input;

namespace HERE.Account.Phone.SampleData 
{
    internal class AlmostDoneViewModelSampleData 
    {
        public bool Loading 
        {
            get 
            {
                return false;
            } 
        }
        /// <summary>
        /// The placeholder flag is true while ShowUserPhoto is false, which agrees with UserPhoto
        /// returning null.
        /// </summary>
        public bool ShowPlaceholderPhoto 
        {
            get 
            {
                return true;
            }
        }

        public bool ShowUserPhoto 
        {
            get 
            {
                return false;
            }
        }

        public bool ShowInterface 
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// This is the only writable flag; as an auto-property it starts false until set.
        /// </summary>
        public bool OptInForMarketing 
        {
            get;
            set;
        }
        
        public Uri UserPhoto 
        {
            get 
            {
                return null;
            }
        }

        public string UserName 
        {
            get 
            {
                return null;
            }
        }

        public string UserEmail 
        {
            get 
            {
                return null;
            }
        }


        /// <summary>
        /// Both commands are auto-properties that stay null until assigned.
        /// </summary>
        public ICommand StartNowCommand 
        {
            get;
            set;
        }


        public ICommand MarketingLearnMoreCommand 
        {
            get;
            set;
        }


    }
}
