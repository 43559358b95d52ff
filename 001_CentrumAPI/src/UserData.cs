/*
 * Describes a user as returned by ICentrum's user lookups and as referenced from ExamData staff
 * properties.
 */
using ralvaTra.Signum.Data;

namespace CentrumAPI
{
    public class UserData
    {
        public string Name { get; set; }
        public System.Guid UserId { get; set; }
        public bool Admin { get; set; }
        public System.Guid[] UserGroupIds { get; set; }
    }
}
