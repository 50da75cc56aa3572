/*
 * A recipient-entry control that turns typed text into one tag. As the user types, it filters
 * contacts and group names into a popup list. On Return, Space, Tab or loss of focus it checks the
 * text, or else the highlighted suggestion. If that is a valid email or known group name it
 * becomes the tag; otherwise the text turns red. Key-up and focus loss both go through
 * DoAutocomplete, and a mouse click on a suggestion calls AddEmailAddressFromAutoCompleteList
 * directly. The parent is told about tag creation, deletion, backspace on empty text, email pastes
 * and key presses through bubbling routed events.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using DorvelixPublicCommon;
using SynoVel.Util;
using System.Linq;

namespace SynoVel.Controls.AutoComplete
{
	/// <summary>
	/// Interaction logic for AutoCompleteItem.xaml
	/// </summary>
	public partial class AutoCompleteItem
	{

		/// <summary>
		/// Bubbling events let an enclosing container react to any item's tag changes without
		/// holding a reference to each item.
		/// </summary>
		public static readonly RoutedEvent TagCreatedEvent = EventManager.RegisterRoutedEvent("TagCreatedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteItem));
		public static readonly RoutedEvent TagDeletedEvent = EventManager.RegisterRoutedEvent("TagDeletedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteItem));
		public static readonly RoutedEvent TagBackspaceEvent = EventManager.RegisterRoutedEvent("TagBackspaceEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteItem));
		public static readonly RoutedEvent EmailPastedEvent = EventManager.RegisterRoutedEvent("EmailPastedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteItem));
		public static readonly RoutedEvent KeyDownEvent = EventManager.RegisterRoutedEvent("KeyDownEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteItem));

		/// <summary>
		/// Text seen by the previous DoAutocomplete call, kept so Backspace is reported only when
		/// the box was already empty before the key.
		/// </summary>
		private string previousTxtValue = "";

		public AutoCompleteItem()
		{
			InitializeComponent();

			// Only signals the paste; the paste is not cancelled, so the text still lands in the
			// box.
			DataObject.AddPastingHandler(txtEmailOrGroupName, (sender, e) =>
			{
				if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
					return;
				var pasteText = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
				var rEMail = new Regex(@"([a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z0-9._-]+)");
				if (rEMail.IsMatch(pasteText))
				{
					RaiseEvent(new RoutedEventArgs(EmailPastedEvent, this));
				}
				else
				{
					return;
				}
			});

			popup.Placement = PlacementMode.Custom;
			// Returns a single position at the supplied offset, with no fallback placements.
			popup.CustomPopupPlacementCallback += (size, targetSize, offset) => new[] { new CustomPopupPlacement(offset, PopupPrimaryAxis.Horizontal) };
		}


		public bool IsTagged()
		{
			// IsVisible is also false while the control itself is not shown, so a hidden item
			// reports untagged.
			return tag.IsVisible;
		}

		public bool IsTagEmpty()
		{
			return !IsTagged() && string.IsNullOrEmpty(txtEmailOrGroupName.Text);
		}

		public string GetEmail()
		{
			// Meaningful only after a tag has been created, since only that step writes lblTag.
			return lblTag.Text;
		}

		/// <summary>
		/// Null key args come from focus loss and act like a commit key, except that
		/// TagCreatedEvent is not raised.
		/// </summary>
		internal void DoAutocomplete(object sender, KeyEventArgs keyEventArgs)
		{
			txtEmailOrGroupName.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#000000"));

			// Stripping spaces means Space, itself a commit key, never leaves a space in the
			// value.
			txtEmailOrGroupName.Text = txtEmailOrGroupName.Text.Replace(" ", "");

			if (txtEmailOrGroupName.Text == "")
			{
				popup.IsOpen = false;

				// With "a" typed, Backspace empties the box while previousTxtValue is still "a",
				// so nothing is raised; a second Backspace finds "" and raises TagBackspaceEvent.
				if (keyEventArgs != null && keyEventArgs.Key == Key.Back)
				{
					if (previousTxtValue == "")
					{
						RaiseEvent(new RoutedEventArgs(TagBackspaceEvent, this));
					}
				}

				previousTxtValue = txtEmailOrGroupName.Text;

				return;
			}

			previousTxtValue = txtEmailOrGroupName.Text;

			if (keyEventArgs == null || keyEventArgs.Key == Key.Return || keyEventArgs.Key == Key.Space || keyEventArgs.Key == Key.Tab)
			{
				// Typed text takes priority over the list: a valid address or an exact group name
				// is tagged exactly as typed.
				if (PublicCommonUtil.IsEmailSyntaxValid(txtEmailOrGroupName.Text) || App.GetGroupNames().Contains(txtEmailOrGroupName.Text))
				{
					tag.Visibility = Visibility.Visible;
					txtEmailOrGroupName.Visibility = Visibility.Collapsed;

					popup.IsOpen = false;

					lblTag.Text = txtEmailOrGroupName.Text;

					if (keyEventArgs != null && (keyEventArgs.Key == Key.Return || keyEventArgs.Key == Key.Space || keyEventArgs.Key == Key.Tab))
					{
						RaiseEvent(new RoutedEventArgs(TagCreatedEvent, this));
					}
				}
				else
				{
					// Falls back to the highlighted suggestion, which must itself pass the same
					// check; red text marks a failed commit.
					if (list.SelectedItem != null)
					{
						if (PublicCommonUtil.IsEmailSyntaxValid(list.SelectedItem.ToString()) || App.GetGroupNames().Contains(list.SelectedItem.ToString()))
						{
							AddEmailAddressFromAutoCompleteList(keyEventArgs != null);
						}
						else
						{
							txtEmailOrGroupName.Foreground = new SolidColorBrush((System.Windows.Media.Color)(ColorConverter.ConvertFromString("#ff0000")));
						}
					}
					else
					{
						txtEmailOrGroupName.Foreground = new SolidColorBrush((System.Windows.Media.Color)(ColorConverter.ConvertFromString("#ff0000")));
					}
				}
				return;
			}

			// Kiosk mode never builds or shows suggestions.
			if (SynoVel.Config.SynoVelConfig.KioskMode)
				return;

			// The index is saved before the list is rebuilt, so arrow-key navigation carries over
			// between keystrokes.
			var selectedIndex = list.SelectedIndex;
			list.Items.Clear();

			foreach (var contact in App.GetContacts(false))
			{
				// Case-insensitive: the email must start with the text, or the name must contain
				// it. The list stops at 15 entries and holds each email once.
				if (contact.email.ToLower().StartsWith(txtEmailOrGroupName.Text.ToLower()) && list.Items.Count < 15 && ! list.Items.Contains(contact.email))
				{
					list.Items.Add(contact.email);
				}

				if (contact.name.ToLower().Contains(txtEmailOrGroupName.Text.ToLower()) && list.Items.Count < 15 && !list.Items.Contains(contact.email))
				{
					list.Items.Add(contact.email);
				}
			}

			foreach (var groupName in App.GetGroupNames())
			{
				// Groups match by prefix only, come after contacts and take whatever remains of
				// the 15 slots.
				if (groupName.ToLower().StartsWith(txtEmailOrGroupName.Text.ToLower()) && list.Items.Count < 15)
				{
					list.Items.Add(groupName);
				}
			}
			popup.IsOpen = list.Items.Count > 0;

			if (keyEventArgs != null && keyEventArgs.Key == Key.Up)
			{
				if (selectedIndex > 0)
				{
					selectedIndex--;
				}
			}
			else if (keyEventArgs != null && keyEventArgs.Key == Key.Down)
			{
				if (selectedIndex < list.Items.Count - 1)
				{
					selectedIndex++;
				}
			}

			// With no prior selection the first suggestion is highlighted, so Return can commit
			// it.
			if (selectedIndex == -1 && list.Items.Count > 0)
			{
				selectedIndex = 0;
			}

			list.SelectedIndex = selectedIndex;
		}

		private void TextBox_KeyUp(object sender, KeyEventArgs keyEventArgs)
		{
			// Raised before DoAutocomplete, so listeners hear about the key before any tag is
			// created.
			RaiseEvent(new RoutedEventArgs(KeyDownEvent, this));

			DoAutocomplete(sender, keyEventArgs);
		}

		/// <summary>
		/// Defaults to raising TagCreatedEvent, so a mouse click on a suggestion always announces
		/// the new tag.
		/// </summary>
		private void AddEmailAddressFromAutoCompleteList(bool raiseTagCreated = true)
		{
			tag.Visibility = Visibility.Visible;
			txtEmailOrGroupName.Visibility = Visibility.Collapsed;

			popup.IsOpen = false;

			lblTag.Text = list.SelectedItem.ToString();

			if (raiseTagCreated)
			{
				RaiseEvent(new RoutedEventArgs(TagCreatedEvent, this));
			}
		}

		private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(TagDeletedEvent, this));
		}

		internal void FocusTextField()
		{
			// After a 100 ms background wait, focus is set on the dispatcher thread, because WPF
			// elements may only be touched there.
			SynoVelUtil.RunTask(() =>
			{
				Thread.Sleep(100);
				SynoVelUtil.RunTaskInDispachThread(() =>
				{
					txtEmailOrGroupName.Focus();
				});	
			});
		}

		private void TxtEmail_OnLostFocus(object sender, RoutedEventArgs e)
		{
			// Commits after a short delay, passing null args so the tag is created without raising
			// TagCreatedEvent.
			SynoVelUtil.RunTask(delegate
			{
				Thread.Sleep(10);
				SynoVelUtil.RunTaskInDispachThread(() =>
				{
					DoAutocomplete(sender, null);
				});
			});
		}

		private void List_MouseClicked(object sender, MouseEventArgs e)
		{
			AddEmailAddressFromAutoCompleteList();
		}
	}
}
