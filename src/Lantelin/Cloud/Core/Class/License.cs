/*
 * Holds a license's type, its name and a start date that may be null.
 */
namespace Lantelin.Cloud.Core.Class
{
    public class License
    {
        public string LicenseType { get; set; }
        public string Name { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
