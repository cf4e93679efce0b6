using System;
using System.Windows.Input;
using HERE.Account.Analytics;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;

namespace HERE.Account.ViewModels
{
  /// <summary>
  /// ViewModel for Notices and Safety page.
  /// </summary>
  public class NoticesAndSafetyViewModel : AccountViewModel
  {
    private readonly
      IAccountService               _accountService;

    private readonly
      IAnalyticsService             _analyticsService;

    private readonly
      IFtuService                   _ftuService;

    /// <summary>
    /// Gets or sets a property that represents whether the Analytics is enabled.
    /// </summary>
    public Boolean IsAnalyticsEnabled
    {
      get
      {
        // The analytics service stores an opt-out flag, so this property shows it inverted.
        return !_analyticsService.OptOut;
      }
      set
      {
        // The service stores the inverse, so equal values mean the setting really changes; a write
        // of the current value does nothing and raises no change event.
        if (_analyticsService.OptOut == value)
        {
          _analyticsService.OptOut = !value;
          RaisePropertyChanged("IsAnalyticsEnabled");
        }
      }
    }

    /// <summary>
    /// Gets or sets a property that represents whether the Probe is enabled.
    /// </summary>
    public Boolean IsProbeEnabled
    {
      get
      {
        return !_analyticsService.IsProbeDisabled;
      }
      set
      {
        // Same inverted check as IsAnalyticsEnabled; a write only goes through when the stored
        // disabled flag matches the new enabled value.
        if (_analyticsService.IsProbeDisabled == value)
        {
          _analyticsService.IsProbeDisabled = !value;
          RaisePropertyChanged("IsProbeEnabled");
          // The description text depends on the probe state, so bindings to it are refreshed too.
          RaisePropertyChanged(() => ProbeSettingsDescription);
        }
      }
    }

    /// <summary>
    /// Gets a property that represents whether the Analytics settings should be visbale.
    /// </summary>
    public Boolean IsAnalyticsSettingVisible
    {
      get
      {
        // Both settings are hidden in unsupported regions, whatever the first-time-use service
        // asks for.
        return _ftuService.IsAnalyticsSettingShownInNotices && !_accountService.IsUnsupportedRegion;
      }
    }

    /// <summary>
    /// Gets a property that represents whether the Probe settings should be visbale.
    /// </summary>
    public Boolean IsProbeSettingVisible
    {
      get
      {
        return _ftuService.IsProbeSettingShownInNotices && !_accountService.IsUnsupportedRegion;
      }
    }

    /// <summary>
    /// Gets a property that represents whether the data collection notice should be visbale.
    /// </summary>
    public Boolean IsDataCollectionNoticesVisible
    {
      get
      {
        // The notice is shown when at least one of the two settings is visible.
        return IsAnalyticsSettingVisible || IsProbeSettingVisible;
      }
    }

    /// <summary>
    /// Gets a property that represents the title for probe settings.
    /// </summary>
    public String ProbeSettingsTitle
    {
      get
      {
        return TextService.NoticesAndSafetyProbeSettingsTitle;
      }
    }

    /// <summary>
    /// Gets a property that represents the description for probe settings.
    /// </summary>
    public String ProbeSettingsDescription
    {
      get
      {
        if (!IsProbeEnabled)
        {
          return TextService.NoticesAndSafetyProbeSettingsDisabledDescription;
        }
        else
        {
          return TextService.NoticesAndSafetyProbeSettingsEnabledDescription;
        }
      }
    }

    /// <summary>
    /// Gets the command for go to next page
    /// </summary>
    public ICommand NextCommand
    {
      get;
      private set;      
    }

    /// <summary>
    /// Gets the command for going to learn more about data collection to improve online the map page.
    /// </summary>
    public ICommand LearnMoreOnlineImprovementCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the command for going to learn more about data collection to improve online the traffic page.
    /// </summary>
    public ICommand LearnMoreOnlineTrafficCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the Terms command
    /// </summary>
    public ICommand TermsCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the Privacy command
    /// </summary>
    public ICommand PrivacyCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the command for learning more.
    /// </summary>
    public ICommand LearnMoreCommand
    {
      get;
      private set;
    }
    
    public NoticesAndSafetyViewModel(IAnalyticsService analyticsService,
                                    IFtuService ftuService,
                                    IAccountService accountService,
                                    TextService textService,
                                    Common.IPageNameResolver pageNameResolver)
      : base(analyticsService, ftuService, textService, pageNameResolver)
    {
      _accountService = accountService;
      _analyticsService = analyticsService;
      _ftuService = ftuService;

      // Create commands
      NextCommand = new LastUsedDelegateCommand(this, _ => NavigateNext());
      TermsCommand = new LastUsedDelegateCommand(this,
                                              _ => Navigator.Navigate(
                                                        Configuration.ServiceTermsUri.ToUri()));
      PrivacyCommand = new LastUsedDelegateCommand(this,
                                              _ => Navigator.Navigate(
                                                        Configuration.PrivacyPolicyUri.ToUri()));
      LearnMoreCommand = new LastUsedDelegateCommand(this,
                                              _ => Navigator.Navigate(
                                                        Configuration.NoticesAndSafetyLearnMoreUri.ToUri()));
                                
      LearnMoreOnlineImprovementCommand = new LastUsedDelegateCommand(this,
                                              _ => Navigator.Navigate(
                                                      Configuration.NoticesAndSafetyLearnMoreImprovementOnlineUri.ToUri()));
      LearnMoreOnlineTrafficCommand = new LastUsedDelegateCommand(
                                              this,
                                              _ => Navigator.Navigate(
                                                    Configuration.NoticesAndSafetyLearnMoreTrafficOnlineUri.ToUri()));
    }   

    private void NavigateNext()
    {
      // Terms are accepted before any navigation, so every branch below continues with terms
      // already accepted.
      FtuService.AcceptTerms();

      // When an unsupported region is detected, skip first time hint to avoid irrelevant login page
      if (_accountService.IsUnsupportedRegion)
      {
        Navigate(AccountPages.HereWhatsNewPage);
      }
      else if (_accountService.SignedInAccount != null)
      {
        //if we are already signed in, just accepted terms so finish the first time use
        Navigate(AccountPages.FinishFtuPage);
      }
      else
      {
        Navigate(AccountPages.HereLoginChoicePage);
      }

      //now that accepted this point, the user can't go back to this page without going all the way back to the first getStarted Ftu Page
      this.AccountNavigator.ClearStack();

    }
  }
}
