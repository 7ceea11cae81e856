/*
 * Plain data holder for one user's company, name, postal address and VatId, keyed by kUser. It
 * contains no logic.
 */
namespace QualeBex.Core
{
    public class LocalUser
    {
        public int kUser { get; set; }
        public string Company { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string StreetNo { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string VatId { get; set; }
    }
}
