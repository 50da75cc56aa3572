// Plain stand-in for Outlook's interop assembly: Outlook is a host program and there is no COM here.
// It holds the types and members that OutlookImporter calls; its folders are empty.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderContacts = 10,
        olFolderSuggestedContacts = 30
    }

    public class Application
    {
        public NameSpace GetNamespace(string type)
        {
            return new NameSpace();
        }
    }

    public class NameSpace
    {
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return new MAPIFolder();
        }
    }

    public class MAPIFolder
    {
        public Items Items { get; } = new Items();
    }

    /// <summary>A folder's items, counted from 1 as in Outlook.</summary>
    public class Items
    {
        private readonly List<object> items = new List<object>();

        public int Count
        {
            get { return items.Count; }
        }

        public object this[object index]
        {
            get { return items[(int)index - 1]; }
        }
    }

    public interface ContactItem
    {
        string Email1Address { get; set; }
        string Email2Address { get; }
        string Email3Address { get; }
        string Email1DisplayName { get; set; }
        string Email2DisplayName { get; }
        string Email3DisplayName { get; }
        string MobileTelephoneNumber { get; set; }
        string PrimaryTelephoneNumber { get; }
        string OtherTelephoneNumber { get; }
        string BusinessTelephoneNumber { get; }
    }
}
