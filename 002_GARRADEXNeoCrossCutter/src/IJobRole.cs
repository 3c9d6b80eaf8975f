/*
 * Contract for a job role record: an Id and a Value plus organisation, organisation code,
 * position, staff group and subgroup, all as settable strings.
 */
namespace GARRADEX.NeoCrossCutter
{
    public interface IJobRole
    {
        string Id { get; set; }
        string Value { get; set; }
        string Organisation { get; set; }
        string OrganisationCode { get; set; }
        string Position { get; set; }
        string StaffGroup { get; set; }
        string StaffSubGroup { get; set; }
    }
}
