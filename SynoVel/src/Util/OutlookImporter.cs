/*
 * Copies the user's Outlook contacts into the server address book. The work is handed to
 * SynoVelUtil.RunTask as one delegate. That delegate opens Outlook over COM and gathers
 * ContactItem objects from the Contacts and Suggested Contacts folders. It fills each contact's
 * first email, mobile number and display name from fallbacks, drops contacts without a valid
 * address, and updates or adds on the server those whose email or mobile is not yet in
 * App.Contacts. Every COM object is released explicitly: folders as soon as collection ends,
 * contacts only after the server calls.
 */
using SynoVel.Config;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Api.Dto.Responses;
using DorvelixPublicCommon.Connector;
using DorvelixPublicCommon.Objects;
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Exception = System.Exception;

namespace SynoVel.Util
{
    class OutlookImporter
    {
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        static bool running = false;
        /// <summary>
        /// Nothing happens unless Outlook is installed and the auto-sync setting is exactly "YES",
        /// compared case-sensitively; every failure inside the delegate ends in the outer catch,
        /// which only logs it.
        /// </summary>
        public static void SyncAddresses()
        {
            if (SynoVelUtil.IsOutlookInstalled && SynoVelConfig.AutoSyncContacts == "YES")
            {
                SynoVelUtil.RunTask(() =>
                {
                    try
                    {
                        // Created outside the inner try, so if Outlook can't be started the whole
                        // sync is abandoned and only logged.
                        Application outlook = new Microsoft.Office.Interop.Outlook.Application();
                        
                        List<ContactItem> outlookContacts = null;


                        Items items = null;
                        MAPIFolder recipientCache = null;
                        NameSpace ns = null;
                        MAPIFolder contacts = null;
                        object obj = null;

                        try
                        {
                            outlookContacts = new List<ContactItem>();
                            ns = outlook.GetNamespace("MAPI");
                            contacts = ns.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                            items = contacts.Items;
                            // Outlook collections are indexed from 1, so the loop runs from 1 to
                            // Count inclusive; entries that aren't ContactItem are released at
                            // once because nothing keeps them.
                            for (int i = 1; i <= items.Count; i++)
                            {
                                obj = items[i];
                                if (obj is ContactItem)
                                {
                                    outlookContacts.Add(obj as ContactItem);
                                }
                                else
                                {
                                    Marshal.ReleaseComObject(obj);
                                }
                            }


                            // The first Items collection is released and the variable cleared
                            // before it is reused for the second folder, so the finally block
                            // neither misses the first collection nor releases it twice.
                            Marshal.ReleaseComObject(items);
                            items = null;
                            recipientCache = ns.GetDefaultFolder(OlDefaultFolders.olFolderSuggestedContacts);
                            items = recipientCache.Items;
                            for (int i = 1; i <= items.Count; i++)
                            {
                                obj = items[i];
                                if (obj is ContactItem)
                                {
                                    outlookContacts.Add(obj as ContactItem);
                                }
                                else
                                {
                                    Marshal.ReleaseComObject(obj);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while reading either folder is only logged; the contacts
                            // collected up to that point, possibly none, still go through the
                            // steps below.
                            log.Warn(ex);
                        }
                        finally
                        {
                            // Folders, their Items and the namespace are released here whatever
                            // happened, while the collected ContactItem objects stay alive until
                            // the finally that follows the server calls.
                            if (items != null)
                            {
                                Marshal.ReleaseComObject(items);
                            }
                            if (contacts != null)
                            {
                                Marshal.ReleaseComObject(contacts);
                            }
                            if (recipientCache != null)
                            {
                                Marshal.ReleaseComObject(recipientCache);
                            }
                            if (ns != null)
                            {
                                Marshal.ReleaseComObject(ns);
                            }
                        }

                        ContactItem outlookContact = null;
                        // Walks backwards so that RemoveAt(i) only shifts entries already visited.
                        for (int i = outlookContacts.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                outlookContact = outlookContacts[i];


                                // Address fallback: if Email1 is empty, Email2 is copied in, then
                                // Email3; e.g. with Email1 and Email2 empty and Email3 holding
                                // address A, Email1 becomes A with Email3's display name. Every
                                // later step reads only the Email1 fields.
                                if (string.IsNullOrEmpty(outlookContact.Email1Address))
                                {
                                    outlookContact.Email1Address = outlookContact.Email2Address;
                                    outlookContact.Email1DisplayName = outlookContact.Email2DisplayName;
                                }
                                if (string.IsNullOrEmpty(outlookContact.Email1Address))
                                {
                                    outlookContact.Email1Address = outlookContact.Email3Address;
                                    outlookContact.Email1DisplayName = outlookContact.Email3DisplayName;
                                }


                                // Contacts still without a syntactically valid address are
                                // released here and removed from the list, so the final cleanup
                                // won't release them a second time.
                                if (string.IsNullOrEmpty(outlookContact.Email1Address) || !PublicCommonUtil.IsEmailSyntaxValid(outlookContact.Email1Address))
                                {
                                    Marshal.ReleaseComObject(outlookContact);
                                    outlookContacts.RemoveAt(i);
                                    continue;
                                }

                                // The mobile number falls back to the primary, then the other,
                                // then the business number, and may still end up empty.
                                if (string.IsNullOrEmpty(outlookContact.MobileTelephoneNumber))
                                {
                                    outlookContact.MobileTelephoneNumber = outlookContact.PrimaryTelephoneNumber;
                                }
                                if (string.IsNullOrEmpty(outlookContact.MobileTelephoneNumber))
                                {
                                    outlookContact.MobileTelephoneNumber = outlookContact.OtherTelephoneNumber;
                                }
                                if (string.IsNullOrEmpty(outlookContact.MobileTelephoneNumber))
                                {
                                    outlookContact.MobileTelephoneNumber = outlookContact.BusinessTelephoneNumber;
                                }

                                // Display name clean-up: an empty name becomes the address, text
                                // from the first "(" on is cut off, "<address>" is removed, and
                                // spaces and then single quotes are trimmed. Example with address
                                // A: "'Sales' <A>" becomes "'Sales' ", then "'Sales'", then
                                // "Sales".
                                if (string.IsNullOrEmpty(outlookContact.Email1DisplayName))
                                {
                                    outlookContact.Email1DisplayName = outlookContact.Email1Address;
                                }

                                if (outlookContact.Email1DisplayName.Contains("("))
                                {
                                    outlookContact.Email1DisplayName = outlookContact.Email1DisplayName.Substring(0, outlookContact.Email1DisplayName.IndexOf("("));
                                }
                                if (outlookContact.Email1DisplayName.Contains("<" + outlookContact.Email1Address + ">"))
                                {
                                    outlookContact.Email1DisplayName = outlookContact.Email1DisplayName.Replace("<" + outlookContact.Email1Address + ">", "");
                                }
                                outlookContact.Email1DisplayName = outlookContact.Email1DisplayName.Trim();
                                outlookContact.Email1DisplayName = outlookContact.Email1DisplayName.Trim(new[] { '\'' });

                            }
                            catch (Exception ex)
                            {
                                // A contact that fails here is only logged and stays in the list,
                                // so it can still be synced with whatever fields it had by then.
                                log.Error("Error processing email address " + outlookContact.Email1Address + " - " + outlookContact.Email1DisplayName);
                            }
                        }

                        List<ContactItem> contactsToSync = new List<ContactItem>();
                        foreach (ContactItem candidate in outlookContacts)
                        {
                            // A contact is synced when its address is unknown to App.Contacts
                            // (compared case-insensitively) or when it has a mobile number that no
                            // known contact has; e.g. a known address with a new mobile passes and
                            // is sent as an update below.
                            bool emailIsValid = !App.Contacts.Any(f => f.email.ToLowerInvariant() == candidate.Email1Address.ToLowerInvariant());
                            bool phoneIsValid = candidate.MobileTelephoneNumber != null && !App.Contacts.Any(f => f.mobile != null && f.mobile.ToLowerInvariant() == candidate.MobileTelephoneNumber.ToLowerInvariant());

                            if (emailIsValid || phoneIsValid)
                            {
                                contactsToSync.Add(candidate);
                            }
                        }
                        log.Debug("Synching " + contactsToSync.Count() + " addresses to the Dorvelix Address Book");

                        try
                        {

                            foreach (ContactItem contactItem in contactsToSync)
                            {
                                //update mobile info
                                Contact existingOnline = App.Contacts.FirstOrDefault(c => c.email.ToLowerInvariant() == contactItem.Email1Address.ToLowerInvariant());
                                // The address alone decides between update and add: a match
                                // overwrites that server contact's name and mobile with the
                                // Outlook values, no match creates a new contact.
                                if (existingOnline != null)
                                {
                                    log.Debug("Updating contact to server: " + existingOnline.contactid + " | " + contactItem.Email1Address + " | " + contactItem.MobileTelephoneNumber);
                                    ApiContactsUpdate.Invoke(SynoVelConfig.LoginToken, existingOnline.contactid, contactItem.Email1Address, contactItem.Email1DisplayName, contactItem.MobileTelephoneNumber, false,DorvelixPublicCommon.PublicCommonConst.DorvelixEnvironment.PROD);
                                }
                                else
                                {
                                    //add new contact
                                    ApiContactsAdd.Invoke(SynoVelConfig.LoginToken, contactItem.Email1Address, contactItem.Email1DisplayName, contactItem.MobileTelephoneNumber, false, PublicCommonConst.DorvelixEnvironment.PROD);
                                    log.Debug("Adding contact to server: " + contactItem.Email1Address + " | " + contactItem.MobileTelephoneNumber);
                                }

                                Main.GetInstance().SetTaskbarMessage("Synchronizing address from Outlook: " + contactItem.Email1Address, true, -1);
                            }

                        }
                        catch (Exception ex)
                        {
                            // The exception goes to SynoVelUtil.HandleInvalidLoginTokenException
                            // and is rethrown, so the remaining contacts are skipped, the outer
                            // catch logs it, and the summary message and App.GetContacts are not
                            // reached.
                            SynoVelUtil.HandleInvalidLoginTokenException(ex);
                            throw;
                        }
                        finally
                        {
                            // Runs only after the server calls because they read the ContactItem
                            // properties; it releases every contact still listed, synced or not,
                            // and then the Outlook application object.
                            outlookContacts.ForEach(c => Marshal.ReleaseComObject(c));
                            Marshal.ReleaseComObject(outlook);
                        }

                        if (contactsToSync.Count > 0)
                        {
                            Main.GetInstance().SetTaskbarMessage("Synchronized " + contactsToSync.Count + " email addresses from Outlook", timeout: 5000);
                        }
                        // App.GetContacts is reached only when the sync loop finished without an
                        // exception.
                        App.GetContacts();
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error syncing contacts ", ex);
                    }
                });

            }
        }
    }
}
