/*
 * Client for contact records covering list, add, update and delete. Each method is one inherited
 * verb call under api/Contacts, and tokenless overloads pass CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class ContactsService : ApiServiceBase, IContactsService
{
    public ContactsService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<Contact>> GetAllContactsAsync() => GetAllContactsAsync(CancellationToken.None);
    public Task<List<Contact>> GetAllContactsAsync(CancellationToken cancellationToken) => Get<List<Contact>>("api/Contacts/GetAllContacts", cancellationToken);
    public Task<Contact> AddContactAsync(Contact contact) => AddContactAsync(contact, CancellationToken.None);
    public Task<Contact> AddContactAsync(Contact contact, CancellationToken cancellationToken) => Post<Contact>("api/Contacts/AddContact", contact, cancellationToken);
    public Task UpdateContactAsync(string id, Contact contact) => UpdateContactAsync(id, contact, CancellationToken.None);
    /// <summary>
    /// The id goes as a query pair while the contact goes as the body, so the two are sent
    /// separately. The untyped Put returns no updated contact.
    /// </summary>
    public Task UpdateContactAsync(string id, Contact contact, CancellationToken cancellationToken) => Put("api/Contacts/UpdateContact", contact, cancellationToken, ("id", id));
    public Task DeleteContactAsync(string id) => DeleteContactAsync(id, CancellationToken.None);
    /// <summary>
    /// Null body; the id query pair alone selects the contact.
    /// </summary>
    public Task DeleteContactAsync(string id, CancellationToken cancellationToken) => Delete("api/Contacts/DeleteContact", null, cancellationToken, ("id", id));
}
