/*
 * Holds one plant share record as returned by the handover and shared-check responses: the plant,
 * whether a pin is set, the sender and recipient identities, and the share's status.
 */
using System;

namespace GarlaVia
{
	public class ApiPlantShared
	{
		public string Handle { get; set; }
		public string PlantHandle { get; set; }
		public string PlantName { get; set; }
		public bool HasPin { get; set; }
		public string SenderFullName { get; set; }
		public string SenderEmail { get; set; }
		public string SenderRole { get; set; }
		public string RecipientGivenName { get; set; }
		public string RecipientLastName { get; set; }
		public string RecipientEmail { get; set; }
		public string RecipientRole { get; set; }
		/// <summary>
		/// Each of the three timestamps is nullable, so readers must handle a missing value.
		/// </summary>
		public DateTime? SharedOn { get; set; }
		public DateTime? AcceptedOn { get; set; }
		public DateTime? RejectedOn { get; set; }
		public string Status { get; set; }
	}
}
