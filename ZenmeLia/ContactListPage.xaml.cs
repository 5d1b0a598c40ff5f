/*
 * Shows the device contacts from the IContactService dependency in a list sorted by name, with a
 * search entry that filters them by name or by phone-number digits. Tapping a row toggles one
 * selected contact, which is tracked both in selectedItem and in the row's Selected flag. The send
 * menu item adds the share object's country code to that contact's number and asks Utils for a
 * share code. It then opens a wa.me link with the filled-in message, or shows an error alert. Both
 * outcomes pop back to the root page.
 */
namespace ZenmeLia
{
    using Acr.UserDialogs;
    using ZenmeLia.Helpers;
    using ZenmeLia.Interface;
    using ZenmeLia.Model;
    using ZenmeLia.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactListPage : ContentPage
    {
        /// <summary>
        /// The list actually shown and searched on selection; every search change replaces it with
        /// fresh items, so Selected flags on the old items are dropped.
        /// </summary>
        List<PhoneContact> contacts = null;
        /// <summary>
        /// Unfiltered source list; the shown list is always built from CloneObject results of it
        /// rather than from it directly.
        /// </summary>
        List<PhoneContact> rawContacts = null;
        private ShareJson shareObj { get; set; }
        private PhoneContact selectedItem { get; set; } = null;
        private ContactListViewModel vm = new ContactListViewModel();
        public ContactListPage()
        {
            InitializeComponent();
            LoadData();
        }

        public ContactListPage(ShareJson inputMessage)
        {
            InitializeComponent();

            shareObj = inputMessage;

            LoadData();
        }

        void LoadData()
        {
            Title = "Refer a Friend";
            vm.SearchText = null;
            this.BindingContext = vm;
            // A null result becomes an empty list so the later Count and Where calls have a list
            // to work on.
            var data = DependencyService.Get<IContactService>().GetAllContacts();
            if (data is object)
            {
                rawContacts = data.ToList();
            }
            else
            {
                rawContacts = new List<PhoneContact>();
            }

            contacts = Utils.CloneObject(rawContacts);
            contacts = contacts.OrderBy(u => u.Name).ToList();
            ContactListView.ItemsSource = contacts;

            ContactListView.ItemSelected += ContactListView_ItemSelected;
        }

        void ContactListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (ContactListView.SelectedItem is object)
            {
                // The row is matched by phone-number digits, not by reference, so with two
                // contacts sharing the same digits the first one in sort order is chosen.
                var item = contacts.First(c => Utils.ExtractNumber(c.PhoneNumber) == Utils.ExtractNumber(((PhoneContact)ContactListView.SelectedItem).PhoneNumber));

                if (selectedItem is object && selectedItem != item)
                    selectedItem.Selected = false;

                // Tapping the selected row again unselects it, and SEND then has no contact.
                item.Selected = !item.Selected;
                selectedItem = item.Selected ? item : null;
                // Clearing the selection lets the same row fire ItemSelected again when tapped;
                // the nested call this triggers sees null and is skipped by the check above.
                ContactListView.SelectedItem = null;
            }
        }

        private async void ShareToWhatsApp()
        {
            if (selectedItem is object)
            {
                var contact = selectedItem;
                string sendTo = contact.PhoneNumber;

                if (!string.IsNullOrWhiteSpace(sendTo))
                {
                    sendTo = Utils.ExtractNumber(sendTo);

                    if (!string.IsNullOrWhiteSpace(sendTo))
                    {
                        // Example: with countryCode "60", "0123456789" loses its leading zero and
                        // becomes "60123456789", while "60123456789" is left unchanged.
                        if (!sendTo.StartsWith(shareObj.countryCode))
                        {
                            if (sendTo.StartsWith("0"))
                            {
                                sendTo = sendTo.Substring(1);
                            }
                            sendTo = shareObj.countryCode + sendTo;
                        }

                        SaveReferralResponse shareCode = await Utils.GenerateShareCode(Utils.ExtractNumber(shareObj.referrer), sendTo);

                        if (shareCode is object && shareCode.success && shareCode.data is object && !string.IsNullOrEmpty(shareCode.data.RecordName))
                        {
                            // Each {0} in messageTemplate becomes the code; other braces stay
                            // as they are.
                            var body = shareObj.messageTemplate.Replace("{0}", shareCode.data.RecordName);
                            // The body goes into the query string, so it must be URL-encoded; a
                            // blank template gives an empty text parameter.
                            body = !string.IsNullOrWhiteSpace(body) ? HttpUtility.UrlEncode(body) : string.Empty;
                            await Launcher.TryOpenAsync(new Uri($"https://wa.me/{sendTo}?text={body}"));
                            await Navigation.PopToRootAsync();
                        } else {

                            var alertConfig = new AlertConfig();
                            // A failed response that still carries a RecordName shows that value
                            // as the alert message.
                            if (shareCode is object && shareCode.data is object && !string.IsNullOrEmpty(shareCode.data.RecordName)) {
                                alertConfig.Message = shareCode.data.RecordName;
                            } else {
                                alertConfig.Message = "Sorry, an error has occured.";

                            }
                            alertConfig.Title = "Error";
                            // The page pops to root only after the user dismisses the alert.
                            alertConfig.SetAction(async () =>
                            {
                                await Navigation.PopToRootAsync();
                            });
                            UserDialogs.Instance.Alert(alertConfig);
                        }

                    }

                }
            }
        }

        private void MenuSend_Clicked(object sender, EventArgs e)
        {
            // Not awaited, so the handler returns before the share code request finishes.
            ShareToWhatsApp();
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (rawContacts is object && rawContacts.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(vm.SearchText))
                {
                    // Matches are case-insensitive substrings of either the digits of the number
                    // or the name; a null number or name just skips that test.
                    contacts = Utils.CloneObject(rawContacts.Where(u => (u.PhoneNumber is object && Utils.ExtractNumber(u.PhoneNumber).IndexOf(vm.SearchText, StringComparison.InvariantCultureIgnoreCase) >= 0) || (u.Name is object && u.Name.IndexOf(vm.SearchText, StringComparison.InvariantCultureIgnoreCase) >= 0))).ToList();

                }
                else
                {
                    contacts = Utils.CloneObject<IEnumerable<PhoneContact>>(rawContacts).ToList();
                }

                if (contacts is object)
                {
                    contacts = contacts.OrderBy(u => u.Name).ToList();
                }
            }

            // The rebuilt list holds new items, so the old selection can't refer to any of them
            // and is cleared.
            selectedItem = null;
            ContactListView.SelectedItem = null;
            ContactListView.ItemsSource = contacts;
        }
    }
}
