/*
 * Holds one settable SearchText string for the contact list.
 */
namespace ZenmeLia.Model
{
    public class ContactListViewModel
    {
        public string SearchText { get; set; }
    }
}
