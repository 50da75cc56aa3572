/*
 * Shows an editable list of email entries as AutoCompleteItem children of wrapPanelToField, where
 * the last child acts as the input entry. Routed events raised by the items bubble up to the
 * handlers registered in the constructor. Those handlers add or remove children and then refresh
 * the placeholder label. AddTag appends a new input item only when the panel is empty or its last
 * item reports IsTagged, then moves focus to the last child. GetEmailAddresses reads GetEmail from
 * every item that IsTagged. Each cast of a child assumes the panel holds only AutoCompleteItem
 * instances.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SynoVel.Util;

namespace SynoVel.Controls.AutoComplete
{
    public partial class AutoComplete : UserControl
    {
        public AutoComplete()
        {
            InitializeComponent();
            // AddHandler on this control catches these events from any child item as they route
            // upward, so individual items never need wiring.
            AddHandler(AutoCompleteItem.TagCreatedEvent, new RoutedEventHandler(TagCreated));
            AddHandler(AutoCompleteItem.TagDeletedEvent, new RoutedEventHandler(TagDeleted));
            AddHandler(AutoCompleteItem.TagBackspaceEvent, new RoutedEventHandler(TagBackspace));
            AddHandler(AutoCompleteItem.EmailPastedEvent, new RoutedEventHandler(EmailPasted));
            // Any key press inside the control re-evaluates whether the placeholder should show.
            AddHandler(AutoCompleteItem.KeyDownEvent, new RoutedEventHandler(KeyDownInAutocompleteControl));
        }

        private void KeyDownInAutocompleteControl(object sender, RoutedEventArgs e)
        {
            SetToTextVisibility();
        }

        private void SetToTextVisibility()
        {
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                // The placeholder is visible when the panel is empty, or when it holds a single
                // item that IsTagEmpty. For example, one empty input item gives Visible, while a
                // tag plus an input gives Hidden. Hidden keeps the label's layout space.
                lblToPlaceholder.Visibility = wrapPanelToField.Children.Count == 0
                || (wrapPanelToField.Children.Count == 1 && (wrapPanelToField.Children[0] as AutoCompleteItem).IsTagEmpty())
                    ? Visibility.Visible : Visibility.Hidden;
            });
        }

        private void EmailPasted(object sender, RoutedEventArgs e)
        {
            Regex rx = new Regex(@"([a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z0-9._-]+)");
            foreach (var m in rx.Matches(Clipboard.GetText()))
            {
                AutoCompleteItem aci = new AutoCompleteItem();
                aci.txtEmailOrGroupName.Text = m.ToString();
                // The handler is called directly with null sender and args, so the text just set
                // is processed the same way typed text would be.
                aci.DoAutocomplete(null, null);
                // Each new item is inserted before the last child, so the trailing input item
                // stays last. The pasting item is itself a child, so Count is at least 1 here.
                wrapPanelToField.Children.Insert(wrapPanelToField.Children.Count - 1, aci);
            }

            // The tag that received the paste is removed, since the parsed addresses replace its
            // raw contents, and a new input tag takes its place at the end.
            AutoCompleteItem ac = e.OriginalSource as AutoCompleteItem;
            wrapPanelToField.Children.Remove(ac);
            AddTag();
        }

        private void TagCreated(object sender, RoutedEventArgs e)
        {
            AddTag();
        }

        /// <summary>
        /// Backspace removes the item just before the one that raised the event. With children [A,
        /// B, C], a backspace from C ends with pos = 1, so B is removed. When the source is the
        /// first child, pos stays -1 and nothing is removed.
        /// </summary>
        private void TagBackspace(object sender, RoutedEventArgs e)
        {
            int i = 0;
            int pos = -1;
            foreach (AutoCompleteItem child in wrapPanelToField.Children)
            {
                if (child == (AutoCompleteItem)e.OriginalSource && i > 0)
                {
                    pos = i - 1;
                }

                i++;
            }

            if (pos != -1)
            {
                wrapPanelToField.Children.RemoveAt(pos);
            }

            SetToTextVisibility();
        }

        /// <summary>
        /// Returns null on an empty panel, which AddTag treats as a reason to create the first
        /// item.
        /// </summary>
        internal AutoCompleteItem GetLastTag()
        {
            if (wrapPanelToField.Children.Count == 0)
            {
                return null;
            }
            return (AutoCompleteItem)wrapPanelToField.Children[wrapPanelToField.Children.Count - 1];
        }

        private void TagDeleted(object sender, RoutedEventArgs e)
        {
            wrapPanelToField.Children.Remove((AutoCompleteItem)e.OriginalSource);
            SetToTextVisibility();
        }

        internal void SetFocusOnLastAutoCompleteControl()
        {
            if (wrapPanelToField.Children.Count == 0)
            {
                return;
            }

            ((AutoCompleteItem)wrapPanelToField.Children[wrapPanelToField.Children.Count - 1]).FocusTextField();

            SetToTextVisibility();
        }

        private void WrapPanelToField_OnGotFocus(object sender, RoutedEventArgs e)
        {
            AddTag();
        }

        /// <summary>
        /// Adding only when the last item is tagged keeps at most one untagged input at the end.
        /// When the last item is still untyped input, this just refocuses it. Focus, mouse-up,
        /// placeholder clicks, tag creation and pastes all end up here.
        /// </summary>
        public void AddTag()
        {
            var lastTag = GetLastTag();
            if (lastTag == null || lastTag.IsTagged())
            {
                AutoCompleteItem tag = new AutoCompleteItem();
                wrapPanelToField.Children.Add(tag);
            }
            SetFocusOnLastAutoCompleteControl();
            SetToTextVisibility();
        }

        private void wrapPanelToField_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AddTag();
        }

        private void wrapPanelToField_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies application-wide, so leaving resets it to null to
            // restore normal cursor selection.
            Mouse.OverrideCursor = Cursors.IBeam;
        }

        private void wrapPanelToField_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        public void Clear()
        {
            // The input item is removed as well, so the next AddTag creates a fresh one.
            wrapPanelToField.Children.Clear();
            SetToTextVisibility();
        }

        public List<string> GetEmailAddresses()
        {
            // Untagged input text is left out. Cast throws InvalidCastException if any child is
            // not an AutoCompleteItem.
            return wrapPanelToField.Children.Cast<AutoCompleteItem>().Where(ac => ac.IsTagged()).Select(ac => ac.GetEmail()).ToList();
        }

        private void LblToPlaceholder_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            AddTag();
        }
    }
}
