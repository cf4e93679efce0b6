/*
 * Adds a call-to-action control to an ad info bubble and runs the ad's action when it is tapped.
 * OnAttached continues only when the bubble data is AdsInfoBubbleData with a CallToAction. It
 * builds an AdAction, puts the control in a newly added grid column and subscribes to its tap
 * event. OnDetaching reverses this. The tap handler depends on adAction from OnAttached.
 */
using CydeNo.UIComponents.Ads;
using CydeNo.UIComponents.InfoBubble.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using CydeNo.Services;
using CydeNo.Services.Dto.Ads;
using CydeNo.OneWorld;

namespace CydeNo.UIComponents.InfoBubble
{
	public class AdsSecondaryActionBehavior : SecondaryActionBehavior
	{
		private readonly AdsSecondaryActionControl actionControl;
		private AdAction adAction;

		public AdsSecondaryActionBehavior()
		{
			actionControl = new AdsSecondaryActionControl();
		}

		protected override void OnAttached()
		{
			base.OnAttached();

			if (actionControl == null)
			{
				return;
			}

			// BubbleData is checked again after the cast because AdAction.Create needs both the
			// call to action and the bubble title.
			var data = BubbleData as AdsInfoBubbleData;
			if (data == null || data.CallToAction == null)
			{
				return;
			}

			adAction = AdAction.Create(data.CallToAction, BubbleData.Title);
			actionControl.ActionType = adAction.ActionType;

			Grid.SetColumn(actionControl, AddColumn());
			AssociatedObject.RootContent.Children.Add(actionControl);

			actionControl.SecondaryActionTap += OnSecondaryActionTap;
		}

		protected override void OnDetaching()
		{
			if (actionControl != null)
			{
				if (AssociatedObject != null)
				{
					AssociatedObject.RootContent.Children.Remove(actionControl);
				}
				actionControl.SecondaryActionTap -= OnSecondaryActionTap;
			}

			// Clearing the action makes a tap that arrives after detaching do nothing.
			adAction = null;

			base.OnDetaching();
		}

		private void OnSecondaryActionTap(object sender, SecondaryActionTapEventArgs args)
		{
			if (adAction == null)
			{
				return;
			}

			adAction.Execute(AdActionPlacement.InfoBubbleSecondaryAction);
		}
	}
}
