/*
 * Reads every phone-number row from the Android contacts provider and turns each new name and
 * number pair into a PhoneContact, splitting the display name at spaces into first and last name.
 * The class is registered with the Xamarin.Forms DependencyService as the Android IContactService.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using ZenmeLia.Interface;
using ZenmeLia.Model;

[assembly: Xamarin.Forms.Dependency(typeof(ZenmeLia.Droid.ContactServiceImplementation))]

namespace ZenmeLia.Droid
{
    public class ContactServiceImplementation : IContactService
    {
        public IEnumerable<PhoneContact> GetAllContacts()
        {
            List<PhoneContact> allContacts = new List<PhoneContact>();
            // A null projection and selection return all columns for every phone row, and the
            // provider gives one row per number, so a contact with two numbers yields two entries.
            using (ICursor phones = Application.Context.ContentResolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri, null, null, null, null))
            {
                // A null cursor leaves the result as an empty list.
                if (phones != null)
                {
                    while (phones.MoveToNext())
                    {
                        // A row that throws, for example a null display name reaching Split, is
                        // logged and skipped, and the loop carries on with the next row.
                        try
                        {
                            string name = phones.GetString(phones.GetColumnIndex(ContactsContract.PhoneLookup.InterfaceConsts.DisplayName));
                            string phoneNumber = phones.GetString(phones.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.Number));
                            
                            if (!PhoneContact.IsExist(allContacts, name, phoneNumber))
                            {
								// Only the first two words are used: "Jane Ann Doe" gives
								// FirstName "Jane" and LastName "Ann", while "Jane" alone gives
								// LastName "".
								string[] userName = name.Split(new char[] { ' ' });
								PhoneContact contact = new PhoneContact();

								contact.FirstName = userName[0];
								if (userName.Length > 1)
								{
									contact.LastName = userName[1];
								}
								else
								{
									contact.LastName = "";
								}
								contact.Name = name;
								contact.PhoneNumber = phoneNumber;
								allContacts.Add(contact);
                            }
                        }
						catch (Exception ex)
						{
                            Debug.WriteLine(ex);
						}

                    }
                    phones.Close();
                }
            }

            return allContacts;
        }


     
    }
}
