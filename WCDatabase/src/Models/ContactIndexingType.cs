using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>
    /// Name parts a contact index can be built on.
    /// </summary>
    public enum ContactIndexingType
    {
        FirstName, 
        LastName,
        CompanyName  ,

        // Names the web API (027) uses for the types above.
        FirstNameKey = FirstName,
        LastNameKey = LastName,
        CompanyNameKey = CompanyName
    }
}
