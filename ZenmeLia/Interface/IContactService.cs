/*
 * Declares a source that returns every phone contact as a PhoneContact.
 */
using System.Collections.Generic;
using ZenmeLia.Model;

namespace ZenmeLia.Interface
{
    public interface IContactService
    {
        IEnumerable<PhoneContact> GetAllContacts();
    }
}
