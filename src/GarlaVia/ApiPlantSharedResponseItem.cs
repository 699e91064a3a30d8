namespace GarlaVia
{
    using System;

    /// <summary>Item of response to a shared plant.</summary>
    public class ApiPlantSharedResponseItem
    {
        /// <summary>Gets or sets the handle.</summary>
        /// <value>The handle.</value>
        public string Handle { get; set; }

        /// <summary>Gets or sets the plant handle.</summary>
        /// <value>The plant handle.</value>
        public string PlantHandle { get; set; }

        /// <summary>Gets or sets the name of the plant.</summary>
        /// <value>The name of the plant.</value>
        public string PlantName { get; set; }

        /// <summary>Gets or sets the type of the plant.</summary>
        /// <value>The type of the plant.</value>
        public string PlantType { get; set; }

        /// <summary>Gets or sets the name of the recipient given.</summary>
        /// <value>The name of the recipient given.</value>
        public string RecipientGivenName { get; set; }

        /// <summary>Gets or sets the name of the recipient last.</summary>
        /// <value>The name of the recipient last.</value>
        public string RecipientLastName { get; set; }

        /// <summary>Gets or sets the recipient email.</summary>
        /// <value>The recipient email.</value>
        public string RecipientEmail { get; set; }

        /// <summary>Gets or sets the identifier of the sender user.</summary>
        /// <value>The identifier of the sender user.</value>
        public int SenderUserId { get; set; }

        /// <summary>Gets or sets the full name of the sender.</summary>
        /// <value>The full name of the sender.</value>
        public string SenderFullName { get; set; }

        /// <summary>Gets or sets the sender email.</summary>
        /// <value>The sender email.</value>
        public string SenderEmail { get; set; }

        /// <summary>Gets or sets a value indicating whether the PIN has.</summary>
        /// <value>True if the PIN has, false if not.</value>
        public bool HasPin { get; set; }

        /// <summary>Gets or sets a value indicating whether to show in home.</summary>
        /// <value>True to show in home, false to hide in home.</value>
        public bool ShowInHome { get; set; }

        /// <summary>Gets or sets the shared on.</summary>
        /// <value>The shared on.</value>
        public DateTime? SharedOn { get; set; }

        /// <summary>Gets or sets the accepted on.</summary>
        /// <value>The accepted on.</value>
        public DateTime? AcceptedOn { get; set; }

        /// <summary>Gets or sets the rejected on.</summary>
        /// <value>The rejected on.</value>
        public DateTime? RejectedOn { get; set; }

        /// <summary>Gets or sets the status.</summary>
        /// <value>The status.</value>
        public string Status { get; set; }

        /// <summary>Gets or sets the salt.</summary>
        /// <value>The salt.</value>
        public string Salt { get; set; }

        /// <summary>Gets or sets the data.</summary>
        /// <value>The data.</value>
        public string Data { get; set; }

        /// <summary>Gets or sets the home settings.</summary>
        /// <value>The home settings.</value>
        public string HomeSettings { get; set; }
    }
}
