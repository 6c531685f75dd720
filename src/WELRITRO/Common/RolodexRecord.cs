namespace WELRITRO.Common
{
	/// <summary>
	/// One Rolodex entry as read by RoloDataRead. A masterIdx of -1 marks a facility; any other
	/// value is the idx of the facility a department belongs to.
	/// </summary>
	public class RolodexRecord
	{
		public int lclIdx { get; set; }
		public int idx { get; set; }
		public string Name { get; set; }
		public string FacilityNumber { get; set; }
		public string Department { get; set; }
		public string AddressLine1 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }
		public string Phone { get; set; }
		public string PhExt { get; set; }
		public string Fax { get; set; }
		public string FaxExt { get; set; }
		public int? masterIdx { get; set; }
		public string speedCode { get; set; }
		public string facilityType { get; set; }
		public string SpecialNotes { get; set; }
		public string PrePlanFile { get; set; }
	}
}
