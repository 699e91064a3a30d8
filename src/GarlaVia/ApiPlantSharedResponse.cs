namespace GarlaVia
{
    /// <summary>API item of the response of the plant shared request.</summary>
    public class ApiPlantSharedResponse
    {
        /// <summary>Gets or sets the items.</summary>
        /// <value>Items.</value>
        public ApiPlantSharedResponseItem[] Items { get; set; }
    }
}
