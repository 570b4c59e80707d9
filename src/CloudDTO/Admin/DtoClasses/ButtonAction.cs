/*
 * Plain data copy of ButtonActionEntity's two columns, filled and read by ButtonActionPersistence.
 */
namespace CloudDTO.Admin.DtoClasses
{
    public partial class ButtonAction
    {
        public string ButtonSerialNumber { get; set; }
        public int? CustomerId { get; set; }
    }
}
