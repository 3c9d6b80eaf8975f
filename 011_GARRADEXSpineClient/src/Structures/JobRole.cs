namespace GARRADEX.SpineClient.Structures
{
    using GARRADEX.NeoCrossCutter;

    /// <summary>
    /// One of the user's roles as the validate response lists it.
    /// </summary>
    public class JobRole : IJobRole
    {
        public string Id { get; set; }

        public string Value { get; set; }

        public string Organisation { get; set; }

        public string OrganisationCode { get; set; }

        public string Position { get; set; }

        public string StaffGroup { get; set; }

        public string StaffSubGroup { get; set; }
    }
}
