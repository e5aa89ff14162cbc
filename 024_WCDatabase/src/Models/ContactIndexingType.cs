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
        CompanyName  
    }
}
