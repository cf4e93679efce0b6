/*
 * List entry for an ExploreResult that colors its text with the accent brush when it matches the
 * selected category, and runs SelectedCommand with its category when tapped. The match is
 * recomputed only when SelectedCategory changes, through OnSelectedCategoryChanged and
 * TextForeground.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;

namespace CydeNo.UIComponents
{
  public partial class CategoryListItem : UserControl, INotifyPropertyChanged
  {
      public static readonly DependencyProperty CategoryProperty = DependencyProperty.Register(
          "Category", typeof(ExploreResult),
          typeof(CategoryListItem), new PropertyMetadata(null));

      public static readonly DependencyProperty SelectedCommandProperty = DependencyProperty.Register(
          "SelectedCommand", typeof(ICommand),
          typeof(CategoryListItem), new PropertyMetadata(null));

      public static readonly DependencyProperty SelectedCategoryProperty = DependencyProperty.Register(
          "SelectedCategory", typeof(ExploreResult),
          typeof(CategoryListItem), new PropertyMetadata(OnSelectedCategoryChanged));

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// The type is added to TiltEffect.TiltableItems only if it is absent, so creating many items
      /// leaves one entry.
      /// </summary>
      public CategoryListItem()
      {
          this.InitializeComponent();
          // Bindings inside LayoutRoot resolve against this control's own properties rather than
          // an inherited data context.
          LayoutRoot.DataContext = this;

          // Add this control to TiltableItems List
          if (TiltEffect.TiltableItems.IndexOf(typeof(CategoryListItem)) == -1)
              TiltEffect.TiltableItems.Add(typeof(CategoryListItem));
      }

      public ICommand SelectedCommand
      {
          get { return (ICommand)GetValue(SelectedCommandProperty); }
          set { SetValue(SelectedCommandProperty, value); }
      }

      public ExploreResult Category
      {
          get { return (ExploreResult)GetValue(CategoryProperty); }
          set { SetValue(CategoryProperty, value); }
      }

      public ExploreResult SelectedCategory
      {
          get { return (ExploreResult)GetValue(SelectedCategoryProperty); }
          set { SetValue(SelectedCategoryProperty, value); }
      }

      public SolidColorBrush TextForeground
      {
          get
          {
              // Selection is compared by Title, not by reference: a category titled Food is
              // highlighted whenever the selected one is also titled Food, and a null on either
              // side gives the normal foreground brush.
              bool selected = SelectedCategory != null
                              && Category != null
                              && SelectedCategory.Title == Category.Title;

              return ((SolidColorBrush)(Application.Current.Resources[selected ? "PhoneAccentBrush" : "PhoneForegroundBrush"]));
          }
      }

      /// <summary>
      /// Changing Category alone does not recolor the text; the brush is recomputed only here, when
      /// SelectedCategory changes.
      /// </summary>
      public static void OnSelectedCategoryChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
          // Update the text color
          var control = sender as CategoryListItem;

          if (control != null)
          {
              control.CategoryText.Foreground = control.TextForeground;
          }
      }

      protected override void OnTap(System.Windows.Input.GestureEventArgs e)
      {
          base.OnTap(e);
          if (SelectedCommand != null)
          {
              // The command receives this item's Category as its parameter, so one command can
              // serve every item in a list.
              SelectedCommand.Execute(Category);
          }
      }
  }
}
