namespace TWS_Models.Xml.PO
{
	/// <summary>
	/// One relation call: a caller (PersonGuid) was transferred NTransfert times to a contact
	/// (ContactRelationGuid, a person guid or a phone number).
	/// </summary>
	public class CDataRelationCalls
	{
		public string PersonGuid { get; set; }
		public string ContactRelationGuid { get; set; }
		public int NTransfert { get; set; }
	}
}
